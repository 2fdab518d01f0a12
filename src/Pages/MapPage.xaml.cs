/*
 * Shows the points from MapViewModel on a Leaflet map: each appearance reloads the data, then
 * either fills the web view with HTML built by CreaMappaHtml or hides the map in favour of the
 * message section. The constructor sets the view model as binding context before any appearance,
 * and the loading overlay covers the page only while LoadDataAsync runs.
 */
using System.Globalization;
using System.Text;
using System.Text.Json;
using QuaroVio.Models.ViewModels;

namespace QuaroVio.Pages
{
    public partial class MapPage : ContentPage
    {
        public MapViewModel ViewModel { get; set; }

        public MapPage()
        {
            InitializeComponent();
            ViewModel = new MapViewModel();
            BindingContext = ViewModel;
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            LoadingOverlay.IsVisible = true;
            await ViewModel.LoadDataAsync();
            controlErrore.Errore = ViewModel.Errore;

            // With no markers the map stays hidden and the API's message or the error shows.
            bool conMarker = ViewModel.Markers.Count > 0;
            mapWebView.IsVisible = conMarker;
            sezioneMessaggio.IsVisible = !conMarker;
            if (conMarker)
            {
                // CreaMappaHtml reads markers[0] to centre the map, so it is reached only when at
                // least one marker exists.
                mapWebView.Source = new HtmlWebViewSource { Html = CreaMappaHtml(ViewModel.Markers) };
            }
            LoadingOverlay.IsVisible = false;
        }

        /// <summary>
        /// A Leaflet map centred on the first marker, with one marker and its title for each point.
        /// </summary>
        private static string CreaMappaHtml(List<Models.ResultMap> markers)
        {
            // Invariant formatting always writes a dot, so 45.6 never becomes 45,6, which
            // JavaScript would read as two array items.
            string Coord(double valore) => valore.ToString(CultureInfo.InvariantCulture);
            var script = new StringBuilder();
            foreach (var marker in markers)
            {
                // Serializing the title gives a quoted JavaScript string with any double quotes
                // inside it escaped, so a title containing quotes still passes to bindPopup as one
                // argument.
                script.Append($"L.marker([{Coord(marker.Lat)}, {Coord(marker.Lon)}]).addTo(map).bindPopup({JsonSerializer.Serialize(marker.Titolo)});");
            }
            return $@"<!DOCTYPE html>
<html>
<head>
    <meta name='viewport' content='initial-scale=1, maximum-scale=1'>
    <style>
        #map {{ height: 100%; width: 100%; }}
        html, body {{ height: 100%; margin: 0; padding: 0; }}
    </style>
    <link rel='stylesheet' href='https://unpkg.com/leaflet@1.7.1/dist/leaflet.css' />
    <script src='https://unpkg.com/leaflet@1.7.1/dist/leaflet.js'></script>
</head>
<body>
    <div id='map'></div>
    <script>
        var map = L.map('map').setView([{Coord(markers[0].Lat)}, {Coord(markers[0].Lon)}], 14);
        L.tileLayer('https://{{s}}.tile.openstreetmap.org/{{z}}/{{x}}/{{y}}.png', {{
            attribution: 'Map data &copy; OpenStreetMap contributors'
        }}).addTo(map);
        {script}
    </script>
</body>
</html>";
        }
    }
}
