/*
 * Shows one image item with its caption and description. The item is passed in at construction,
 * and its fields are copied to the controls each time the page appears.
 */
using System;
using Microsoft.Maui.Controls;
using Microsoft.Maui.Graphics;
using QuaroVio.Models;

namespace QuaroVio.Pages
{
    public partial class DettaglioImmaginePage : ContentPage
    {
        private ImageItem _immagine;

        public DettaglioImmaginePage(ImageItem immagine)
        {
            InitializeComponent();
            _immagine = immagine;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            imgMain.Source = _immagine.Url;
            // A caption or description that is null or empty hides its label rather than leaving
            // blank space.
            if (!String.IsNullOrEmpty(_immagine.Didascalia))
            {
                lblTitolo.Text = _immagine.Didascalia;
            } else
            {
                lblTitolo.IsVisible = false;
            }
            if (!String.IsNullOrEmpty(_immagine.Descrizione))
            {
                lblDescrizione.Text = _immagine.Descrizione;
            } else
            {
                lblDescrizione.IsVisible = false;
            }
        }
    }
}
