/*
 * Builds the page's controls in code, binding them by name to view-model properties and commands,
 * with action buttons in the shell title bar.
 */
using AlvoTia.Models;
using CommunityToolkit.Maui.Alerts;
using CommunityToolkit.Mvvm.ComponentModel;
using Syncfusion.Maui.Core;
using Syncfusion.Maui.Popup;

namespace AlvoTia.Pages;

public partial class PickStockPage : ContentPage
{
    private ImageButton UploadReadings;
    private ImageButton AddReadings;
    private ImageButton ExcelExport;
    private SfTextInputLayout inputSerial;
    private Entry BarCodeEntry;
    private ActivityIndicator actIndicator;
    private CollectionView DataCollection;

    /// <summary>
    /// The compiler never checks binding path strings against view-model member names.
    /// </summary>
    private void InitializeComponent()
    {
        var titleLayout = new HorizontalStackLayout
        {
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.End
        };

        var deleteReadings = new ImageButton
        {
            Source = ImageSource.FromFile("trash.png"),
            HeightRequest = 50,
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.End,
            BackgroundColor = Colors.DarkViolet,
            Margin = new Thickness(3),
            CornerRadius = 10,
            BorderColor = Colors.Transparent
        };
        deleteReadings.SetBinding(ImageButton.CommandProperty, "DeleteReadingsCommand");
        titleLayout.Children.Add(deleteReadings);

        UploadReadings = new ImageButton
        {
            Source = ImageSource.FromFile("upload.png"),
            HeightRequest = 50,
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.End,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(3),
            BorderColor = Colors.LightGray
        };
        UploadReadings.SetBinding(ImageButton.CommandProperty, "OpenUploadReadingsCommand");
        titleLayout.Children.Add(UploadReadings);

        AddReadings = new ImageButton
        {
            Source = ImageSource.FromFile("add.png"),
            HeightRequest = 50,
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.End,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(3),
            BorderColor = Colors.LightGray
        };
        AddReadings.SetBinding(ImageButton.CommandProperty, "OpenAddManualReadingCommand");
        titleLayout.Children.Add(AddReadings);

        ExcelExport = new ImageButton
        {
            Source = ImageSource.FromFile("excel.svg"),
            HeightRequest = 50,
            WidthRequest = 50,
            HorizontalOptions = LayoutOptions.End,
            BackgroundColor = Colors.Transparent,
            Margin = new Thickness(3),
            BorderColor = Colors.LightGray
        };
        ExcelExport.SetBinding(ImageButton.CommandProperty, "ExportToExcelCommand");
        titleLayout.Children.Add(ExcelExport);

        Shell.SetTitleView(this, titleLayout);

        var mainLayout = new VerticalStackLayout
        {
            VerticalOptions = LayoutOptions.FillAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            Spacing = 17,
            BackgroundColor = Colors.Transparent
        };

        inputSerial = new SfTextInputLayout
        {
            Hint = "Comenzar a pickear",
            WidthRequest = 340,
            HeightRequest = 80,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center,
            ContainerBackground = Brush.Transparent,
            ContainerType = ContainerType.Filled,
            FocusedStrokeThickness = 3,
            Stroke = Colors.DarkViolet,
            HintLabelStyle = new LabelStyle
            {
                TextColor = Colors.White,
                FontSize = Device.GetNamedSize(NamedSize.Body, typeof(LabelStyle)),
                FontFamily = "lato"
            }
        };

        BarCodeEntry = new Entry
        {
            VerticalOptions = LayoutOptions.CenterAndExpand,
            HorizontalOptions = LayoutOptions.FillAndExpand,
            VerticalTextAlignment = Microsoft.Maui.TextAlignment.Center,
            FontSize = Device.GetNamedSize(NamedSize.Body, typeof(Entry)),
            HeightRequest = 80,
            BackgroundColor = Colors.Transparent,
            WidthRequest = 320,
            MaxLength = 100
        };
        BarCodeEntry.SetBinding(Entry.TextProperty, "Serial");
        BarCodeEntry.Unfocused += BarCodeEntry_Unfocused;
        inputSerial.Content = BarCodeEntry;
        mainLayout.Children.Add(inputSerial);

        actIndicator = new ActivityIndicator
        {
            Color = Colors.DarkViolet,
            VerticalOptions = LayoutOptions.Center,
            HorizontalOptions = LayoutOptions.Center
        };
        actIndicator.SetBinding(ActivityIndicator.IsRunningProperty, "IsBusy");
        actIndicator.SetBinding(VisualElement.IsVisibleProperty, "IsBusy");
        mainLayout.Children.Add(actIndicator);

        DataCollection = new CollectionView
        {
            ItemsLayout = LinearItemsLayout.Vertical,
            SelectionMode = SelectionMode.Single,
            BackgroundColor = Colors.Transparent,
            ItemTemplate = new DataTemplate(new ReadingItemTemplate { root = this }.LoadDataTemplate)
        };
        DataCollection.SetBinding(ItemsView.ItemsSourceProperty, "ReadingsCollection");
        DataCollection.SetBinding(SelectableItemsView.SelectedItemProperty, "SelectedReading", BindingMode.TwoWay);
        mainLayout.Children.Add(DataCollection);

        var manualQuantityPopup = new SfPopup
        {
            HeightRequest = 250,
            ShowFooter = true,
            MaximumWidthRequest = 350,
            ShowHeader = true,
            AnimationMode = PopupAnimationMode.Zoom,
            ShowCloseButton = false,
            PopupStyle = new PopupStyle
            {
                CornerRadius = new Microsoft.Maui.CornerRadius(10),
                AcceptButtonBackground = Brush.DarkViolet,
                AcceptButtonTextColor = Colors.White,
                PopupBackground = (Brush)Application.Current!.Resources["SecundaryDark"],
                DeclineButtonTextColor = Colors.White,
                FooterFontSize = 15,
                CloseButtonIcon = ImageSource.FromFile("close"),
                HeaderBackground = Brush.DarkViolet,
                FooterBackground = (Brush)Application.Current!.Resources["SecundaryDark"]
            },
            HeaderTemplate = new DataTemplate(new ManualQuantityHeaderTemplate { root = this }.LoadDataTemplate),
            ContentTemplate = new DataTemplate(new ManualQuantityContentTemplate { root = this }.LoadDataTemplate),
            FooterTemplate = new DataTemplate(new ManualQuantityFooterTemplate { root = this }.LoadDataTemplate)
        };
        manualQuantityPopup.SetBinding(SfPopup.IsOpenProperty, "IsManualQuantityVisible");
        manualQuantityPopup.SetBinding(VisualElement.IsVisibleProperty, "IsManualQuantityVisible");
        manualQuantityPopup.SetBinding(SfPopup.AcceptCommandProperty, "AddManualQuantityCommand");
        mainLayout.Children.Add(manualQuantityPopup);

        var existingReadingPopup = new SfPopup
        {
            HeightRequest = 250,
            ShowFooter = true,
            MaximumWidthRequest = 250,
            ShowHeader = true,
            AnimationMode = PopupAnimationMode.Zoom,
            ShowCloseButton = false,
            PopupStyle = new PopupStyle
            {
                CornerRadius = new Microsoft.Maui.CornerRadius(10),
                AcceptButtonBackground = Brush.DarkViolet,
                AcceptButtonTextColor = Colors.White,
                PopupBackground = (Brush)Application.Current!.Resources["SecundaryDark"],
                DeclineButtonTextColor = Colors.White,
                FooterFontSize = 15,
                CloseButtonIcon = ImageSource.FromFile("close"),
                HeaderBackground = Brush.DarkViolet,
                FooterBackground = (Brush)Application.Current!.Resources["SecundaryDark"]
            },
            HeaderTemplate = new DataTemplate(new ExistingReadingHeaderTemplate { root = this }.LoadDataTemplate),
            ContentTemplate = new DataTemplate(new ExistingReadingContentTemplate { root = this }.LoadDataTemplate),
            FooterTemplate = new DataTemplate(new ExistingReadingFooterTemplate { root = this }.LoadDataTemplate)
        };
        existingReadingPopup.SetBinding(SfPopup.IsOpenProperty, "LecturaExistenteVisible");
        existingReadingPopup.SetBinding(VisualElement.IsVisibleProperty, "LecturaExistenteVisible");
        mainLayout.Children.Add(existingReadingPopup);

        Content = new ScrollView
        {
            Content = mainLayout
        };
    }
}
