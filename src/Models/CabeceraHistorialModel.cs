/*
 * Summary row holding an optional date, state text, and nullable quantity and weight totals.
 */
using System;

namespace AlvoTia.Models;

public class CabeceraHistorialModel
{
    public int Id { get; set; }
    public DateTime? Date { get; set; }
    public string? State { get; set; }
    public int? TotalQuantity { get; set; }
    public decimal? TotalWeight { get; set; }
}
