/*
 * Shows one item's content, picked by id, as styled HTML in a web view, and sends outside links to
 * the system launcher. The constructor only stores the id and binds the view model. The item is
 * loaded when the page first appears. The navigating handler then decides which taps stay inside
 * the web view.
 */
using System;
using Microsoft.Maui.Controls;
using QuaroVio.Models.ViewModels;
using System.Diagnostics.CodeAnalysis;
using System.CodeDom.Compiler;
using QuaroVio.Resources;

namespace QuaroVio.Pages
{
    public partial class CMSPage : ContentPage
    {
        private DettagliItemViewModel ViewModel { get; set; }
        private int _idItem { get; set; }

        /// <summary>
        /// Last URL seen by the navigating handler; a repeat of the same URL is cancelled. A link
        /// handed to the launcher leaves the web view where it is, so it is not kept and the next
        /// tap on it opens it again.
        /// </summary>
        string lastUrl = "";

        public CMSPage(int Id)
        {
            InitializeComponent();
            ViewModel = new DettagliItemViewModel();
            BindingContext = ViewModel;

            _idItem = Id;
        }


        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // The item is loaded and rendered only while the view model has none, so returning to
            // the page does not reload it.
            if (ViewModel.Item == null)
            {
                await ViewModel.LoadDataAsync(_idItem, true);
                // Doubled braces are literal CSS braces in the interpolated string. The item text
                // is concatenated raw inside a paragraph, so any HTML tags in it are rendered.
                var htmlSource = $@"
<html>
<head>
    <style>
        @font-face {{
            font-family: 'MontserratRegular';
            src: url('Montserrat-Regular.ttf');
        }}
        body {{
            font-family: 'MontserratRegular', sans-serif;
            font-size: 15px; line-height:24px;
        }}
        ol,ul {{
            padding-left:20px;
        }}
        li {{
            margin-bottom:10px;
        }}
    </style>
</head>
<body>
    <p>" + ViewModel.Item?.Contenuto + "</p>\r\n</body>\r\n</html>";
                cmsPageContent.Source = new HtmlWebViewSource
                {
                    Html = htmlSource
                };
            }
        }

        private void OnWebViewNavigating(object sender, WebNavigatingEventArgs e)
        {
            if (e.Url == lastUrl)
            {
                e.Cancel = true;
                return;
            }

            lastUrl = e.Url;

            // Any URL without these prefixes is allowed to load and stays in lastUrl. A malformed
            // URL makes the Uri constructor throw, and that is only logged.
            if (e.Url.StartsWith("http") || e.Url.StartsWith("mailto") || e.Url.StartsWith("tel"))
            {
                e.Cancel = true;
                lastUrl = "";
                try
                {
                    Microsoft.Maui.ApplicationModel.Launcher.OpenAsync(new Uri(e.Url));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Errore nell'apertura del link: " + ex.Message);
                }
            }
        }
    }
}
