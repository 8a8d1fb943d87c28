using AlvoTia.Services;
using System.Text.Json;
using CommunityToolkit.Mvvm.Messaging;
using CommunityToolkit.Mvvm.Messaging.Messages;
using Syncfusion.Maui.Popup;
using Android.Content.Res;
using AlvoTia.Modelos;
using Syncfusion.Maui.DataSource.Extensions;
using Microsoft.Maui.Platform;

namespace AlvoTia.Pages;

public partial class HoneyPickStockPage : ContentPage
{
    #region Constructor
    /// <summary>
    /// Page for the picking screen; the view model is injected, and messenger handlers tie toasts,
    /// layout changes and scanner focus to this page.
    /// </summary>
    public HoneyPickStockPage(HoneyPickStockViewModel viewModel)
    {
        BindingContext = _viewModel = viewModel;
        // Runs before InitializeComponent, so the command executes against the view model before
        // any control exists.
        viewModel.InitializeCommand.Execute(null);

        InitializeComponent();

        
        NavigationPage.SetHasNavigationBar(this, false);

        WeakReferenceMessenger.Default.Register<HoneyPickStockPage, ToastMessage>(this, (r, m) =>
        {
            ShowMessage(m.Text);
        });

        WeakReferenceMessenger.Default.Register<HoneyPickStockPage, ActiveLayoutMessage>(this, (r, m) =>
        {
            r.ChangeLayout(m.Data, m.EntityBarcode, m.TabName);
        });

        WeakReferenceMessenger.Default.Register<HoneyPickStockPage, EntityFirstLocationActiveMessage>(this, (r, m) =>
        {
            r.ChangeEntityTextLocation(m.Data);
        });



        // Suscribimos mensajes globales de enfoque para trabajar con Honeywell.
        WeakReferenceMessenger.Default.Register<FocusMessage>(this, (sender, message) =>
        {
            // Messages can arrive off the UI thread; Focus must run on the dispatcher, so the call
            // is marshalled when needed.
            if (Dispatcher.IsDispatchRequired)
            {
                Dispatcher.Dispatch(() =>
                {
                    KeepFocus();
                });
            }
            else
            {
                KeepFocus();
            }
        });
        WeakReferenceMessenger.Default.Register<SimpleFocusMessage>(this, (sender, message) =>
        {
            if (Dispatcher.IsDispatchRequired)
            {
                Dispatcher.Dispatch(() =>
                {
                    KeepFocusSimple();
                });
            }
            else
            {
                KeepFocusSimple();
            }
        });
    }
    #endregion

    #region Métodos
    // Mantiene el foco en el campo activo (simple o múltiple).
    // Si el campo está vacío, lo enfoca de inmediato.
    // Si contiene datos, agenda un temporizador breve; al disparar,
    // vuelve a comprobar el campo y lo enfoca sólo si sigue vacío.
    // Así se cancela la automatización durante una lectura reciente.
    private void KeepFocus()
    {
        // Returns without action if the binding context is not this view model.
        var viewModel = BindingContext as HoneyPickStockViewModel;
        if (viewModel == null) return;

        StartEmptyFocusTimer(
            delayMs: 200,
            getBarcode: () => viewModel.PickCodeText,
            focusAction: () =>
            {
                ActivePickCodeEntry.Focus();
                // Hides the soft keyboard after focusing, since readings come from the scanner
                // rather than typing.
                SetSoftInputVisible(ActivePickCodeEntry, false);
            });
    }

    private void KeepFocusSimple()
    {
        var viewModel = BindingContext as HoneyPickStockViewModel;
        if (viewModel == null) return;

        StartEmptyFocusTimer(
            delayMs: 200,
            getBarcode: () => viewModel.PickCodeTextSimple,
            focusAction: () => ActivePickCodeSimpleEntry.Focus());
    }

    // Agenda la comprobación +/- 200 ms después de una lectura;
    // si el mismo campo sigue vacío en el disparo, lo enfoca.
    private void StartEmptyFocusTimer(int delayMs, Func<string?> getBarcode, Action focusAction)
    {
        if (string.IsNullOrWhiteSpace(getBarcode()))
        {
            // Campo ya vacío: enfocar de inmediato sin esperar.
            focusAction();
            return;
        }

        // Each call creates its own one-shot timer, so several scans in a row leave several
        // pending checks; each re-reads the field when it fires.
        var timer = Dispatcher.CreateTimer();
        timer.Interval = TimeSpan.FromMilliseconds(delayMs);
        timer.IsRepeating = false;
        timer.Tick += (s, e) =>
        {
            // Si al disparar el campo sigue vacío, retomar foco.
            if (string.IsNullOrWhiteSpace(getBarcode()))
            {
                focusAction();
            }
            // Si tiene datos, se omite (se asume lectura reciente pendiente).
        };
        timer.Start();
    }
    #endregion
}
