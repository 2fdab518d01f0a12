/*
 * A modal page with one button that opens the system settings screen for this app and another that
 * closes the page by popping the modal stack.
 */
namespace QuaroVio.Pages;

public partial class NoNotifichePage : ContentPage
{
	public NoNotifichePage()
	{
		InitializeComponent();
	}

    private void OpenAppSettingsClicked(object sender, EventArgs e)
    {
        try
        {
            AppInfo.Current.ShowSettingsUI();
        }
        catch (Exception ex)
        {
            // A failure to open settings is only logged, so the page stays open.
            Console.WriteLine("Errore durante l'apertura delle impostazioni: " + ex.Message);
        }
    }

    private void OnClosePageClicked(object sender, EventArgs e)
    {
        Navigation.PopModalAsync();
    }
}
