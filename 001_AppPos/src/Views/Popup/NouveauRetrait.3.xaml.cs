using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AppPos.Views.Popup
{
    public partial class NouveauRetrait : Rg.Plugins.Popup.Pages.PopupPage
    {

        /// <summary>
        /// Builds the cell for one payment product: logo, radio button and label. Bindings resolve
        /// against each product object, which must expose Source, Id and Libelle.
        /// </summary>
        private DataTemplate CreateProduitTemplate()
        {
            // The factory runs once per displayed item, so every product gets its own controls and
            // its own CheckedChanged subscription.
            return new DataTemplate(() =>
            {
                // Row 0 is star-sized for the logo and radio button; row 1 is auto-sized for the
                // label beneath them.
                var grille = new Grid
                {
                    RowDefinitions = new RowDefinitionCollection
                    {
                        new RowDefinition { Height = GridLength.Star },
                        new RowDefinition { Height = GridLength.Auto }
                    },
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = new Thickness(0),
                    VerticalOptions = LayoutOptions.Center
                };

                // The logo is bound twice, once here behind the radio button and once inside its
                // content, so it shows in both layers.
                var fond = new Image
                {
                    Scale = 1,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                fond.SetBinding(Image.SourceProperty, "Source");
                grille.Children.Add(fond);

                // A shared GroupName makes the products mutually exclusive; the checked button's
                // Value carries the bound Id.
                var produit = new RadioButton
                {
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    GroupName = "prod",
                    ControlTemplate = (ControlTemplate)TrouverRessource("ThemeRadioTemplate")
                };
                produit.CheckedChanged += Produit_CheckedChanged;
                produit.SetBinding(RadioButton.ValueProperty, "Id");

                var contenu = new StackLayout
                {
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                var logo = new Image();
                logo.SetBinding(Image.SourceProperty, "Source");
                contenu.Children.Add(logo);

                var identifiant = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    TextColor = Color.FromRgb(50, 49, 48)
                };
                // The path is lowercase "id", not "Id"; binding paths are case-sensitive.
                identifiant.SetBinding(Label.TextProperty, "id");
                contenu.Children.Add(identifiant);

                produit.Content = contenu;
                grille.Children.Add(produit);

                var libelle = new Label
                {
                    FontSize = Device.GetNamedSize(NamedSize.Small, typeof(Label)),
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center,
                    TextColor = Color.FromRgb(50, 49, 48)
                };
                Grid.SetRow(libelle, 1);
                libelle.SetBinding(Label.TextProperty, "Libelle");
                grille.Children.Add(libelle);

                var racine = new StackLayout();
                racine.Children.Add(grille);
                return racine;
            });
        }

        /// <summary>
        /// The page's own resources win over application resources with the same key.
        /// </summary>
        private object TrouverRessource(string cle)
        {
            if (Resources != null && Resources.TryGetValue(cle, out var valeur))
                return valeur;
            if (Application.Current != null && Application.Current.Resources.TryGetValue(cle, out valeur))
                return valeur;
            return null;
        }
    }
}
