/*
 * Content view that shows error text from the bindable Errore property; it is its own binding
 * context, so its XAML can bind to Errore and ReloadData.
 */
using Microsoft.Maui.Controls;

namespace QuaroVio.Controls;

public partial class ErroreControl : ContentView
{
    public Command ReloadData { get; set; }

    public ErroreControl()
    {
        InitializeComponent();
        BindingContext = this;

        ReloadData = new Command((param) =>
        {
        });
    }

    /// <summary>
    /// Defaults to an empty string and binds one way.
    /// </summary>
    public static readonly BindableProperty ErroreProperty = BindableProperty.Create(
        nameof(Errore),
        typeof(string),
        typeof(ErroreControl),
        string.Empty,
        BindingMode.OneWay);

    public string Errore
    {
        get => (string)GetValue(ErroreProperty);
        set => SetValue(ErroreProperty, value);
    }
}
