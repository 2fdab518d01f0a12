/*
 * Shows a PopUp object as a page. The title, description and HTML view start hidden, and each one
 * appears only when its string is not empty. ClosePopup pops the modal page.
 */
using Microsoft.Maui.Controls;
using QuaroVio.Models;

namespace QuaroVio.Pages;
public partial class PopUpPage : ContentPage
{
	private PopUp _params { get; set; }

    public PopUpPage(PopUp p)
	{
		InitializeComponent();
		_params = p;
		lblTitolo.IsVisible = false;
		lblDescrizione.IsVisible = false;
		webView.IsVisible = false;

		if (!string.IsNullOrEmpty(_params.Descrizione))
		{
			lblDescrizione.Text = _params.Descrizione;
			lblDescrizione.IsVisible = true;
		}
		if (!string.IsNullOrEmpty(_params.Titolo))
		{
			lblTitolo.Text = _params.Titolo;
			lblTitolo.IsVisible = true;
		}
		if (!string.IsNullOrEmpty(_params.Html))
		{
			webView.Source = new HtmlWebViewSource
			{
				Html = _params.Html,
			};
			// A WebView has no natural height here, so a fixed 300 makes the HTML visible.
			webView.HeightRequest = 300;
			webView.IsVisible = true;
		}
	}

	private async void ClosePopup(object sender, EventArgs e)
    {
        await Navigation.PopModalAsync();
    }
}
