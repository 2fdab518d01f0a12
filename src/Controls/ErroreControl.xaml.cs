using Microsoft.Maui.Controls;

namespace QuaroVio.Controls;

public partial class ErroreControl : ContentView
{
    public Command ReloadData { get; set; }

    public ErroreControl()
    {
        InitializeComponent();

        // Placeholder command that does nothing until the hosting page replaces it.
        ReloadData = new Command((param) =>
        {
        });
    }
}
