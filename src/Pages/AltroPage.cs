/*
 * Menu page whose tap handlers push other pages onto the navigation stack. The post-type and
 * CMS-page handlers read their target from the gesture's command parameter and show a loading
 * overlay while navigating.
 */
using QuaroVio.Models;

namespace QuaroVio.Pages
{
	public partial class AltroPage : ContentPage
	{
		public AltroPage()
			=> InitializeComponent();

		protected override void OnAppearing()
		{
			base.OnAppearing();
		}

		private async void OnPostTypeFrameTapped(object? sender, TappedEventArgs e)
		{
			// The overlay stays visible until PushAsync completes, and the finally block hides it
			// even if navigation throws.
			LoadingOverlay.IsVisible = true;
			try
			{
				if (sender is Frame frame && e.Parameter is string postType)
				{
					var parametri = new ParametriRicerca(type: postType);
					await Navigation.PushAsync(new ArchivioPage(parametri));
				}
			}
			finally
			{
				LoadingOverlay.IsVisible = false;
			}
		}

		private async void OnPageFrameTapped(object? sender, TappedEventArgs e)
		{
			LoadingOverlay.IsVisible = true;
			try
			{
				// A parameter that is not a number fails TryParse and no page is pushed; for
				// example, "12" opens CMS page 12.
				if (sender is Frame frame && e.Parameter is string idPageResource && int.TryParse(idPageResource, out var idPage))
				{
					await Navigation.PushAsync(new CMSPage(idPage));
				}
			}
			finally
			{
				LoadingOverlay.IsVisible = false;
			}
		}

		private async void OnPreferitiTapped(object? sender, TappedEventArgs e)
		{
			await Navigation.PushAsync(new Preferiti());
		}

		private async void OnRepertorioMultimedialeTapped(object? sender, TappedEventArgs e)
		{
			await Navigation.PushAsync(new RepertorioPage());
		}
	}
}
