using AppPos.ViewsModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        public Home()
        {
            InitializeComponent();

            this.BindingContext = new HomeViewModel();
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's. Returns null when the key
        /// is in neither, so a missing style leaves the default look and a missing converter leaves
        /// the background binding without conversion.
        /// </summary>
        private object FindStaticResource(string key)
        {
            if (Resources != null && Resources.TryGetValue(key, out var value))
                return value;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(key, out value))
                return value;
            return null;
        }

        /// <summary>
        /// Builds one card per list item. The factory lambda runs once for each realised cell, so
        /// every card gets its own view tree and bindings.
        /// </summary>
        private DataTemplate CreateItemTemplate()
        {
            return new DataTemplate(() =>
            {
                var frame = new Frame
                {
                    BorderColor = Color.Gray,
                    Style = (Style)FindStaticResource("EntryFrame")
                };
                // A card is hidden when the item's Show value is false.
                frame.SetBinding(VisualElement.IsVisibleProperty, "Show");
                // Binds to the item itself and passes listView as the parameter, so the converter
                // can pick a colour from the item's position in that list rather than from any
                // item property.
                frame.SetBinding(VisualElement.BackgroundColorProperty,
                    new Binding(".",
                        converter: (IValueConverter)FindStaticResource("IndexToColorConverterGrid"),
                        converterParameter: listView));

                // Column widths are 40 for the image, the rest for the details and 30 for the
                // icon.
                var grid = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = new GridLength(40) },
                        new ColumnDefinition { Width = GridLength.Star },
                        new ColumnDefinition { Width = new GridLength(30) }
                    },
                    Margin = new Thickness(4, 2, 15, 4),
                    Padding = new Thickness(5)
                };

                // The image is drawn at 70% of its laid-out size, so it keeps a margin inside the
                // 40-wide column.
                var image = new Image { Scale = 0.7 };
                image.SetBinding(Image.SourceProperty, "Url");
                grid.Children.Add(image);

                var details = new Grid
                {
                    ColumnDefinitions =
                    {
                        new ColumnDefinition { Width = GridLength.Auto },
                        new ColumnDefinition { Width = GridLength.Star }
                    },
                    RowDefinitions =
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Star }
                    },
                    Padding = new Thickness(10, 0, 10, 0)
                };
                Grid.SetColumn(details, 1);

                var numberLabel = new Label { Style = (Style)FindStaticResource("LabelProduct") };
                Grid.SetColumn(numberLabel, 0);
                Grid.SetRow(numberLabel, 0);
                numberLabel.SetBinding(Label.TextProperty, "LNumeroRecharger");
                details.Children.Add(numberLabel);

                var quantityLabel = new Label
                {
                    HorizontalTextAlignment = TextAlignment.End,
                    Style = (Style)FindStaticResource("LabelProduct"),
                    FontAttributes = FontAttributes.Bold
                };
                Grid.SetColumn(quantityLabel, 1);
                Grid.SetRow(quantityLabel, 0);
                quantityLabel.SetBinding(Label.TextProperty, "LQuantite");
                details.Children.Add(quantityLabel);

                var footer = new StackLayout { Orientation = StackOrientation.Horizontal };
                // The footer spans both detail columns, so time, document number and name share
                // the full width under the number and quantity.
                Grid.SetColumnSpan(footer, 2);
                Grid.SetRow(footer, 1);

                var timeLabel = new Label
                {
                    HorizontalOptions = LayoutOptions.StartAndExpand,
                    Style = (Style)FindStaticResource("LabelProductDate")
                };
                timeLabel.SetBinding(Label.TextProperty, "HeureMinute");
                footer.Children.Add(timeLabel);

                var documentLabel = new Label
                {
                    Style = (Style)FindStaticResource("LabelProductDate"),
                    HorizontalOptions = LayoutOptions.CenterAndExpand
                };
                documentLabel.SetBinding(Label.TextProperty, "NUM_DOC");
                footer.Children.Add(documentLabel);

                // Unlike the other footer labels this one takes no shared style, so its font is
                // set here directly.
                var nameLabel = new Label
                {
                    FontSize = 13,
                    FontAttributes = FontAttributes.Italic,
                    HorizontalOptions = LayoutOptions.EndAndExpand
                };
                nameLabel.SetBinding(Label.TextProperty, "Nom");
                footer.Children.Add(nameLabel);

                details.Children.Add(footer);
                grid.Children.Add(details);

                // The text is a glyph from the "Material" font family, taken from the item's Image
                // property, and its colour comes from Couleur.
                var iconLabel = new Label
                {
                    FontSize = 25,
                    FontFamily = "Material",
                    VerticalOptions = LayoutOptions.Center
                };
                Grid.SetColumn(iconLabel, 2);
                iconLabel.SetBinding(Label.TextColorProperty, "Couleur");
                iconLabel.SetBinding(Label.TextProperty, "Image");
                grid.Children.Add(iconLabel);

                frame.Content = grid;
                return frame;
            });
        }
    }
}
