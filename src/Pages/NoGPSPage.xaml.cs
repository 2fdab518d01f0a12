/*
 * Page with two buttons: one opens the app's page in the system settings, and one closes this page
 * by popping the top modal page.
 */
using Plugin.LocalNotification;
using System.Text.Json;
using QuaroVio.Resources;
using QuaroVio;

namespace QuaroVio.Pages;

public partial class NoGPSPage : ContentPage
{
	public NoGPSPage()
	{
		InitializeComponent();
    }

    private void OpenAppSettingsClicked(object sender, EventArgs e)
    {
        try
        {
            // Failures are only written to the console, and the page stays open.
            AppInfo.Current.ShowSettingsUI();
        }
        catch (Exception ex)
        {
            Console.WriteLine("Errore durante l'apertura delle impostazioni: " + ex.Message);
        }
    }

    private void OnClosePageClicked(object sender, EventArgs e)
    {
        // This only closes the page if it was pushed modally.
        Navigation.PopModalAsync();
    }
}
