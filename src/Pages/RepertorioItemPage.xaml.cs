/*
 * Builds a scrollable detail page for one RepertorioPageItem in code. An item whose MimeType is
 * "Immagine" shows Media as a picture at the top. Any other item gets a tappable label instead,
 * which opens Media through the system launcher. Under these sit the title and the excerpt, then
 * headed sections for description, licence and credits. Each of these is added only when its text
 * is not empty. A card for each author follows. Everything goes into one stack, which becomes the
 * content of the page's scroll view.
 */
using static QuaroVio.Pages.RepertorioPage;

namespace QuaroVio.Pages;
public partial class RepertorioItemPage : ContentPage
{
    public RepertorioItemPage(RepertorioPageItem item)
    {
        InitializeComponent();

        // mainStack holds the optional image first and the info stack second, and it is the only
        // child of the final ScrollView.
        VerticalStackLayout mainStack = new VerticalStackLayout();

        // The test is an exact string comparison. Any other value, including null, goes to the
        // download label further down, so each item gets exactly one of the image or the download
        // link.
        if (item.MimeType == "Immagine")
        {
            // Fill width with AspectFit scales the picture to the page width without cropping. The
            // image sits outside infoStack, so the text padding does not apply to it.
            Image image = new Image
            {
                Source = item.Media,
                Aspect = Aspect.AspectFit,
                HorizontalOptions = LayoutOptions.Fill,
                VerticalOptions = LayoutOptions.Start
            };
            mainStack.Children.Add(image);
        }
        // The padding is 20 on the left and right and 30 on the top and bottom, and it applies to
        // every text section below.
        VerticalStackLayout infoStack = new VerticalStackLayout
        {
            Padding = new Thickness(20, 30, 20, 30)
        };
        if (!string.IsNullOrEmpty(item.Titolo))
        {
            // A LineHeight of 0.8 tightens titles that wrap onto several lines, and the bottom
            // margin of 20 separates the title from the excerpt.
            Label titleLabel = new Label
            {
                Text = item.Titolo,
                FontAttributes = FontAttributes.Bold,
                FontSize = 27,
                LineHeight = 0.8,
                Margin = new Thickness(0, 0, 0, 20)
            };
            infoStack.Children.Add(titleLabel);
        }
        if (!string.IsNullOrEmpty(item.Excerpt))
        {
            Label excerptLabel = new Label
            {
                Text = item.Excerpt,
                Margin = new Thickness(0, 0, 0, 10)
            };
            infoStack.Children.Add(excerptLabel);
        }
        if (!string.IsNullOrEmpty(item.Descrizione))
        {
            // Each headed section is a stack holding a bold localized heading over its text. Its
            // bottom padding of 20 spaces the sections apart, and the licence and credits sections
            // repeat this pattern.
            VerticalStackLayout generaleStack = new VerticalStackLayout
            {
                Padding = new Thickness(0, 0, 0, 20)
            };
            // The key passed to GetString is the text of the heading, so renaming it requires a
            // matching resource entry.
            Label generaleTitoloLabel = new Label
            {
                Text = QuaroVio.Resources.LocalizationResourceManager.GetString("Descrizione"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 3)
            };
            generaleStack.Children.Add(generaleTitoloLabel);
            Label descrizioneLabel = new Label
            {
                Text = item.Descrizione
            };
            generaleStack.Children.Add(descrizioneLabel);

            infoStack.Children.Add(generaleStack);
        }
        if (!string.IsNullOrEmpty(item.Licenza))
        {
            VerticalStackLayout licenzaStack = new VerticalStackLayout
            {
                Padding = new Thickness(0, 0, 0, 20)
            };
            Label licenzaTitoloLabel = new Label
            {
                Text = QuaroVio.Resources.LocalizationResourceManager.GetString("Licenza"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 3)
            };
            licenzaStack.Children.Add(licenzaTitoloLabel);
            Label licenzaLabel = new Label
            {
                Text = item.Licenza,
                Margin = new Thickness(0, 0, 0, 3)
            };
            licenzaStack.Children.Add(licenzaLabel);

            // The link is built only inside the licence section, so a LicenzaUrl with an empty
            // Licenza is never shown.
            if (!string.IsNullOrEmpty(item.LicenzaUrl))
            {
                Label licenzaUrlLabel = new Label
                {
                    Text = QuaroVio.Resources.LocalizationResourceManager.GetString("Vai all'indirizzo della licenza"),
                    Style = (Style)Application.Current.Resources["Link"]
                };
                // The lambda captures item, so LicenzaUrl is read at the moment of the tap, not
                // when the page is built.
                licenzaUrlLabel.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = new Command(async () =>
                    {
                        try
                        {
                            // A malformed address or a failed launch is logged here.
                            await Launcher.OpenAsync(new Uri(item.LicenzaUrl));
                        }
                        catch (Exception ex)
                        {
                            // The failure goes only to the console, and the user gets no on-screen
                            // message.
                            Console.WriteLine("Errore nell'aprire l'URL: " + ex.Message);
                        }
                    })

                });
                licenzaStack.Children.Add(licenzaUrlLabel);
            }
            infoStack.Children.Add(licenzaStack);
        }
        if (!string.IsNullOrEmpty(item.Crediti))
        {
            VerticalStackLayout creditiStack = new VerticalStackLayout
            {
                Padding = new Thickness(0, 0, 0, 20)
            };
            Label creditiTitoloLabel = new Label
            {
                Text = QuaroVio.Resources.LocalizationResourceManager.GetString("Crediti"),
                FontAttributes = FontAttributes.Bold,
                Margin = new Thickness(0, 0, 0, 3)
            };
            creditiStack.Children.Add(creditiTitoloLabel);
            Label creditiLabel = new Label
            {
                Text = item.Crediti,
                Margin = new Thickness(0, 0, 0, 3)
            };
            creditiStack.Children.Add(creditiLabel);
            infoStack.Children.Add(creditiStack);
        }
        if (item.MimeType != "Immagine")
        {
            VerticalStackLayout fileStack = new VerticalStackLayout
            {
                Padding = new Thickness(0, 0, 0, 20)
            };
            // This margin of 20 on each side adds to infoStack's padding of 20, so the button is
            // inset 40 from each edge of the page.
            Label fileLabel = new Label
            {
                Text = QuaroVio.Resources.LocalizationResourceManager.GetString("Scarica il file"),
                Margin = new Thickness(20, 0, 20, 0),
                Style = (Style)Application.Current.Resources["LabelButton"]
            };
            // For a non-image item, Media is treated as an absolute address to open. For an image
            // item, it is used as the image source instead.
            fileLabel.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(async () =>
                {
                    try
                    {
                        // Same rule as the licence link: a bad Media string or a failed launch is
                        // logged.
                        await Launcher.OpenAsync(new Uri(item.Media));
                    }
                    catch (Exception ex)
                    {
                        Console.WriteLine("Errore nell'aprire l'URL: " + ex.Message);
                    }
                })
            });
            fileStack.Children.Add(fileLabel);
            infoStack.Children.Add(fileStack);
        }
        // Autori must not be null, because reading Count would throw. An empty list skips the
        // whole section, heading included.
        if (item.Autori.Count > 0)
        {
            VerticalStackLayout autoriStack = new VerticalStackLayout
            {
                Padding = new Thickness(0, 0, 0, 20)
            };
            // The label and the box have no row or column set, so both sit in the grid's single
            // cell and overlap. Their styles decide how they line up.
            Grid autoriTitoloGrid = new Grid
            {
                Style = (Style)Application.Current.Resources["HeaderSubTitle"]
            };
            Label autoriTitoloLabel = new Label
            {
                Text = QuaroVio.Resources.LocalizationResourceManager.GetString("Autori"),
                Style = (Style)Application.Current.Resources["HeaderSubTitleLabel"],
                Margin = new Thickness(0, 0, 0, 3)
            };
            BoxView autoriTitoloBox = new BoxView
            {
                Style = (Style)Application.Current.Resources["HeaderSubTitleBox"],
                Margin = new Thickness(0, 0, 0, 3)
            };
            autoriTitoloGrid.Children.Add(autoriTitoloLabel);
            autoriTitoloGrid.Children.Add(autoriTitoloBox);
            autoriStack.Children.Add(autoriTitoloGrid);

            foreach (var autore in item.Autori)
            {
                // Each author, in list order, gets one white card with no shadow, and the 10
                // bottom margin spaces the cards apart.
                Frame frame = new Frame
                {
                    Margin = new Thickness(0, 0, 0, 10),
                    BackgroundColor = Colors.White,
                    BorderColor = Colors.White,
                    Padding = 10,
                    HasShadow = false
                };
                // The clip is an ellipse centred at (30,30) with both radii 30, which gives a
                // circle that exactly fills the 60×60 box. AspectFill crops a non-square picture
                // to fill the box first. Changing the size means changing the centre and radii to
                // match.
                Image imageAutore = new Image
                {
                    WidthRequest = 60,
                    HeightRequest = 60,
                    Aspect = Aspect.AspectFill,
                    Source = autore.Immagine,
                    Clip = new EllipseGeometry
                    {
                        Center = new Point(30, 30),
                        RadiusX = 30,
                        RadiusY = 30
                    }
                };
                StackLayout nomiSL = new StackLayout
                {
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center
                };
                Label nomiLabel = new Label
                {
                    FontAttributes = FontAttributes.Bold,
                    FontSize = 20,
                    Text = autore.Nome
                };
                nomiSL.Children.Add(nomiLabel);

                // This row puts the round picture on the left with the bold name beside it,
                // centred vertically.
                StackLayout autoreSL = new StackLayout
                {
                    Orientation = StackOrientation.Horizontal,
                    Spacing = 10
                };
                autoreSL.Children.Add(imageAutore);
                autoreSL.Children.Add(nomiSL);

                // The card stacks the picture-and-name row above the author's gray description.
                StackLayout autoreImageTextSL = new StackLayout
                {
                    Orientation = StackOrientation.Vertical,
                    Spacing = 10,
                    Margin = new Thickness(0, 10, 0, 3)
                };

                Label autoreLabel = new Label
                {
                    TextColor = Colors.Gray,
                    Text = autore.Descrizione
                };
                autoreImageTextSL.Children.Add(autoreSL);
                autoreImageTextSL.Children.Add(autoreLabel);

                frame.Content = autoreImageTextSL;

                autoriStack.Children.Add(frame);
            }
            infoStack.Children.Add(autoriStack);
        }
        // infoStack is added after the optional image, so the text always appears below the
        // picture.
        mainStack.Children.Add(infoStack);

        ScrollView scrollView = new ScrollView
        {
            Content = mainStack
        };

        // Assigning Content replaces whatever content InitializeComponent set up, so the layout
        // built in code is what the page shows.
        Content = scrollView;
    }
}
