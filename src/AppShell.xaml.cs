/*
 * Sends every Shell tab or section switch to the absolute root route of the chosen section. The
 * constructor hooks the handler to Navigating, and a flag prevents nested redirects.
 */
using QuaroVio.Pages;

namespace QuaroVio;

public partial class AppShell : Shell
{
    /// <summary>
    /// Stays true while the handler's own GoToAsync is pending, so a Navigating event raised
    /// meanwhile starts no second redirect.
    /// </summary>
    private bool isNavigating;

    private List<string> route = new List<string>
        {
            "//MainPage","//IniziaViaggio","//CosaFare","//Map"
        };
  
    public AppShell()
    {
        InitializeComponent();
        Navigating += OnShellNavigating;
    }

    private async void OnShellNavigating(object sender, ShellNavigatingEventArgs e)
    {
        string route = string.Empty;

        if (e.Source == ShellNavigationSource.ShellSectionChanged)
        {
            string target = e.Target.Location.OriginalString;

            // A prefix match trims deeper locations to the section root, for example
            // "//CosaFare/Dettaglio" becomes "//CosaFare".
            if (target.StartsWith("//MainPage"))
            {
                route = "//MainPage";
            }
            if (target.StartsWith("//IniziaViaggio"))
            {              
                route = "//IniziaViaggio";
            }
            if (target.StartsWith("//CosaFare"))
            {
                route = "//CosaFare";
            }
            if (target.StartsWith("//Map"))
            {
                route = "//Map";
            }

            // An empty route means the target matched none of the four prefixes, so no navigation
            // happens.
            if (!string.IsNullOrEmpty(route) && !this.isNavigating)
            {
                this.isNavigating = true;
                await Shell.Current.GoToAsync(route);
                this.isNavigating = false;
            }
        }
    }
   
}
