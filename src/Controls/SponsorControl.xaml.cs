/*
 * Exposes a bindable list of sponsors to its XAML and opens a sponsor's link when it is tapped,
 * taking the URL from the tap's command parameter and logging to the console when the parameter is
 * missing or the link cannot be opened.
 */
using System.Collections.Generic;
using Microsoft.Maui.ApplicationModel;
using Microsoft.Maui.Controls;
using QuaroVio.Models;
using System;

namespace QuaroVio.Controls
{
    public partial class SponsorControl : ContentView
    {
        public SponsorControl()
        {
            InitializeComponent();
            // Binds the view to itself, so XAML bindings resolve against this control's
            // properties, such as Sponsor.
            this.BindingContext = this; // Assicura che i binding funzionino
        }

        // Definisci una proprietà bindabile
        public static readonly BindableProperty SponsorProperty =
            BindableProperty.Create(nameof(Sponsor), typeof(List<Sponsor>), typeof(SponsorControl), new List<Sponsor>());

        public List<Sponsor> Sponsor
        {
            get => (List<Sponsor>)GetValue(SponsorProperty);
            set => SetValue(SponsorProperty, value);
        }

        private async void OnLinkUrlTapped(object sender, TappedEventArgs e)
        {
            if (e.Parameter != null)
            {
                string url = e.Parameter.ToString();
                try
                {
                    await Launcher.OpenAsync(new Uri(url));
                }
                catch (Exception ex)
                {
                  Console.WriteLine("Errore nell'aprire l'URL: " + ex.Message);
                }
            }
            else
            {
                Console.WriteLine("Il sender non è un Label.");
            }
        }
    }
}
