/*
 * Declares the internal enum TipoMaestro, whose two members are ProductMaster and BarCodesConfig.
 */
using AlvoTia.Interfaces;
using AlvoTia.Models;
using AlvoTia.Services;
using AlvoTia.Utils;
using CommunityToolkit.Maui.Converters;
using CommunityToolkit.Maui.Views;
using Honeywell.BarcodeReader;
using Microsoft.Maui.Controls.Shapes;

namespace AlvoTia.Pages;

internal enum TipoMaestro
{
    ProductMaster,
    BarCodesConfig,
}
