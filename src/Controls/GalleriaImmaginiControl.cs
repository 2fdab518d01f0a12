/*
 * A MAUI view that shows a titled set of images, with a localized swipe hint that appears only
 * when the list holds more than one image. Tapping an image opens a modal detail page for it. Both
 * public properties are backed by bindable properties, and changing the list re-runs the hint
 * check.
 */
using Microsoft.Maui.Controls;
using System.Collections.Generic;
using QuaroVio.Models;
using QuaroVio.Pages;
using QuaroVio.Resources;

namespace QuaroVio.Controls
{
    public partial class GalleriaImmaginiControl : ContentView
    {
        public static readonly BindableProperty TitoloProperty =
            BindableProperty.Create(
                nameof(Titolo),
                typeof(string),
                typeof(GalleriaImmaginiControl),
                string.Empty,
                BindingMode.TwoWay);

        /// <summary>
        /// The callback runs only when the value actually changes, so the default empty list never
        /// triggers it.
        /// </summary>
        public static readonly BindableProperty GalleriaImmaginiProperty =
            BindableProperty.Create(
                nameof(GalleriaImmagini),
                typeof(List<ImageItem>),
                typeof(GalleriaImmaginiControl),
                new List<ImageItem>(),
                BindingMode.TwoWay,
                // The hint visibility follows the list, whether set through the setter or a binding.
                propertyChanged: (bindable, oldValue, newValue) => ((GalleriaImmaginiControl)bindable).AggiornaVisibilitaLabelNote());

        public GalleriaImmaginiControl()
        {
            InitializeComponent();
            // Bindings inside the control resolve against the control's own properties rather than
            // an inherited context.
            BindingContext = this;
            // Imposta il testo localizzato
            lblNote.Text = LocalizationResourceManager.GetString("Scorri per visualizzare le altre immagini");
        }

        public string Titolo
        {
            get => (string)GetValue(TitoloProperty);
            set => SetValue(TitoloProperty, value);
        }

        public List<ImageItem> GalleriaImmagini
        {
            get => (List<ImageItem>)GetValue(GalleriaImmaginiProperty);
            set => SetValue(GalleriaImmaginiProperty, value);
        }

        private void AggiornaVisibilitaLabelNote()
        {
            // For example, null, zero or one image hides the hint, and two images show it.
            lblNote.IsVisible = GalleriaImmagini != null && GalleriaImmagini.Count > 1;
        }

        private async void OnImageTapped(object sender, TappedEventArgs e)
        {
            // The tapped Image's binding context is cast to ImageItem and pushed modally over the
            // main page.
            if (sender is Image image && image.BindingContext != null)
            {
                var item = image.BindingContext as ImageItem;
                await Application.Current.MainPage.Navigation.PushModalAsync(new DettaglioImmaginePage(item));
            }
        }
    }
}
