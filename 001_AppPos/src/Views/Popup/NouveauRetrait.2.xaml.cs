using AppPos.UserControls;
using AppPos.ViewsModels;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Xamarin.Forms;

namespace AppPos.Views.Popup
{
   

 public partial class NouveauRetrait : PopupPage
    {
        /// <summary>
        /// Builds the whole popup in code. The view model is created first and set as the binding
        /// context so every binding set below resolves against it.
        /// </summary>
        private void InitializeComponent()
        {
            vm = new RetraitVM();

            BindingContext = vm;
            BackgroundColor = new Color(0, 0, 0, 0.8);
            Animation = new ScaleAnimation
            {
                PositionIn = MoveAnimationOptions.Center,
                PositionOut = MoveAnimationOptions.Center,
                ScaleIn = 1.1,
                ScaleOut = 1.5,
                DurationIn = 300,
                DurationOut = 250,
                EasingIn = Easing.SinOut,
                EasingOut = Easing.SinIn,
                HasBackgroundAnimation = true
            };

            CancelBtn = new Button
            {
                StyleId = "CancelBtn",
                Text = "X",
                WidthRequest = 40,
                TextColor = Color.White,
                HeightRequest = 40,
                BackgroundColor = Color.Transparent,
                Margin = new Thickness(0, -5, -10, 0),
                CornerRadius = 25
            };

            var enteteContenu = new StackLayout
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            enteteContenu.Children.Add(new Label
            {
                Text = "Mode paiement",
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                TextColor = Color.White,
                Margin = new Thickness(0)
            });
            enteteContenu.Children.Add(CancelBtn);

            var entete = new Frame
            {
                HorizontalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5),
                Margin = new Thickness(1),
                CornerRadius = 5,
                Content = enteteContenu
            };
            entete.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

            var onglets = new TabView
            {
                HeightRequest = 450,
                TabStripHeight = 60,
                Margin = new Thickness(1, 1, 1, 0),
                TabStripPlacement = TabStripPlacement.Top,
                TabContentBackgroundColor = Color.White
            };
            onglets.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(15, 15, 5, 5));
            onglets.SetDynamicResource(TabView.TabStripBackgroundColorProperty, "PrimaryColor");
            onglets.SetDynamicResource(TabView.TabIndicatorColorProperty, "SecondaryColor");

            onglets.TabItems.Add(CreerOngletRetours());
            onglets.TabItems.Add(CreerOngletPaiement());

            var contenu = new StackLayout();
            contenu.Children.Add(entete);
            contenu.Children.Add(onglets);

            var cadre = new Frame
            {
                Padding = new Thickness(0),
                HasShadow = false,
                BackgroundColor = Color.White,
                Margin = new Thickness(5, 0, 5, 0),
                CornerRadius = 5,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                Content = contenu
            };
            Grid.SetRow(cadre, 1);

            OkBtn = new Button
            {
                StyleId = "OkBtn",
                Text = "Enregistrer",
                VerticalOptions = LayoutOptions.Start,
                FontFamily = "NormalFont",
                WidthRequest = 140,
                Margin = new Thickness(0, -25, 0, 0),
                HeightRequest = 40,
                HorizontalOptions = LayoutOptions.Center,
                CornerRadius = 5,
                TextColor = Color.White
            };
            Grid.SetRow(OkBtn, 2);
            OkBtn.SetDynamicResource(VisualElement.BackgroundColorProperty, "BgColor");

            var racine = new Grid
            {
                BackgroundColor = Color.Transparent,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };
            racine.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            racine.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
            racine.Children.Add(cadre);
            racine.Children.Add(OkBtn);

            Content = racine;
        }

        private TabViewItem CreerOngletRetours()
        {
            // Two 30-wide columns hold the section icon and the detail bullet; the star column
            // takes the remaining width for text.
            var grille = new Grid { Margin = new Thickness(0, 20, 0, 0) };
            grille.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            grille.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            grille.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // Nine rows match the nine row indices used below: 0–3 for the first operator, 4–8 for
            // the second. The 50-high rows (2 and 7) hold the code lines, which can wrap.
            foreach (var hauteur in new double[] { 30, 30, 50, 30, 30, 30, 30, 50, 30 })
                grille.RowDefinitions.Add(new RowDefinition { Height = hauteur });

            grille.Children.Add(CreerIcone(0, 0, "\uE937", 30, LayoutOptions.End));
            grille.Children.Add(CreerTitre(0, "RETOUR ORANGE MONEY"));
            grille.Children.Add(CreerIcone(1, 1, "\uE892", 20, LayoutOptions.Center));
            grille.Children.Add(CreerDetail(1, "Numéro de retour : ", "Numero_Retour_Ormo"));
            grille.Children.Add(CreerIcone(2, 1, "\uE892", 20, LayoutOptions.Center));
            // Passing false makes this detail fill the row horizontally instead of centring its
            // text vertically, leaving room for a longer code value.
            grille.Children.Add(CreerDetail(2, "Code retour : ", "Code_Retour_Ormo", false));
            grille.Children.Add(CreerIcone(3, 1, "\uE892", 20, LayoutOptions.Center));
            grille.Children.Add(CreerDetail(3, "Commission : ", "Commission_Retour_Ormo"));
            grille.Children.Add(CreerIcone(4, 0, "\uE937", 30, LayoutOptions.End));
            grille.Children.Add(CreerTitre(4, "RETOUR MTN MOBILE MONEY"));
            grille.Children.Add(CreerIcone(5, 1, "\uE892", 20, LayoutOptions.Center));
            grille.Children.Add(CreerDetail(5, "Numéro de retour : ", "Numero_Retour_Momo"));
            grille.Children.Add(CreerIcone(6, 1, "\uE892", 20, LayoutOptions.Center));
            grille.Children.Add(CreerDetail(6, "Nom destinatire : ", "Destinataire_Retour_Momo"));
            grille.Children.Add(CreerIcone(7, 1, "\uE892", 20, LayoutOptions.Center));
            grille.Children.Add(CreerDetail(7, "Code retour ", "Code_Retour_Momo"));
            grille.Children.Add(CreerIcone(8, 1, "\uE892", 20, LayoutOptions.Center));
            grille.Children.Add(CreerDetail(8, "Commission : ", "Commission_Retour_Momo"));

            // Unlike the payment tab, this item gets a corner radius effect of 5 on its own.
            var onglet = new TabViewItem
            {
                TextColor = Color.LightSlateGray,
                TextColorSelected = Color.White,
                FontSize = 12,
                Text = "Retours",
                BadgeText = "Nouveau",
                Content = grille
            };
            onglet.SetValue(CornerRadiusEffect.CornerRadiusProperty, new CornerRadius(5));
            return onglet;
        }

        private TabViewItem CreerOngletPaiement()
        {
            var pile = new StackLayout { Margin = new Thickness(0, 15, 0, 0) };

            // The two-column vertical grid shows payment modes side by side; with a fixed height
            // of 80 only the first rows fit without scrolling.
            collectionView = new CollectionView
            {
                StyleId = "collectionView",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 80,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 2 },
                ItemTemplate = new DataTemplate(CreerModeTemplate)
            };
            // Bound by name, so the view model must expose a property called "Liste_Mode"; a
            // misspelled name leaves the list empty without an error.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "Liste_Mode");
            pile.Children.Add(collectionView);

            Numero_Telephone = new IconeEntry { StyleId = "Numero_Telephone" };
            Numero_Telephone.SetValue(IconeEntry.TitleColorProperty, Color.Black);
            Numero_Telephone.SetValue(IconeEntry.TitleProperty, "Numéro du retrait : ");
            Numero_Telephone.SetValue(IconeEntry.PlaceholderProperty, "Numéro du retrait ... ");
            Numero_Telephone.SetValue(IconeEntry.IsSeparatedProperty, true);
            Numero_Telephone.SetValue(IconeEntry.IconeSourceProperty, "@drawable/outline_call_24");
            Numero_Telephone.SetValue(IconeEntry.KeyboardValueProperty, Keyboard.Telephone);
            pile.Children.Add(Numero_Telephone);

            Montant = new ImageEntry { StyleId = "Montant" };
            Montant.SetValue(ImageEntry.TitleColorProperty, Color.Black);
            Montant.SetValue(ImageEntry.TitleProperty, "Montant (GNF): ");
            Montant.SetValue(ImageEntry.PlaceholderProperty, "Montant ... ");
            Montant.SetValue(ImageEntry.IsSeparatedProperty, true);
            Montant.SetValue(ImageEntry.IconeTextProperty, "\uE227");
            Montant.SetValue(ImageEntry.KeyboardValueProperty, Keyboard.Numeric);
            pile.Children.Add(Montant);

            // Starts hidden; nothing in this file changes IsVisible, so it stays hidden unless set
            // from elsewhere.
            PaiementORMO = new StackLayout
            {
                StyleId = "PaiementORMO",
                IsVisible = false,
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Vertical
            };
            PaiementORMO.Children.Add(new Label
            {
                Text = "Merci de faire un paiement marchand en composant le code ci dessous.",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Color.Black,
                FontFamily = "NormalFont"
            });
            // Shown as literal text; "Montant" and "Code" are placeholders for the agent to
            // replace when dialling, not values filled in by the code.
            PaiementORMO.Children.Add(new Label
            {
                Text = "*144*6*123456*Montant*Code#",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 17,
                FontFamily = "BoldFont"
            });
            pile.Children.Add(PaiementORMO);

            var solde = new StackLayout
            {
                Padding = new Thickness(20),
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                Orientation = StackOrientation.Horizontal
            };
            solde.Children.Add(new Label
            {
                Text = "Votre solde actuel est de :",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                TextColor = Color.Black,
                FontFamily = "NormalFont"
            });

            SoldeLabel = new Label
            {
                StyleId = "SoldeLabel",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15,
                FontFamily = "BoldFont"
            };
            // The balance text and its colour both come from the view model; the "GNF" label below
            // shares the same colour binding so the amount and currency always match.
            SoldeLabel.SetBinding(Label.TextProperty, "SSolde");
            SoldeLabel.SetBinding(Label.TextColorProperty, "Courleur_Solde");
            solde.Children.Add(SoldeLabel);

            var devise = new Label
            {
                Text = "GNF",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 14,
                FontFamily = "BoldFont"
            };
            devise.SetBinding(Label.TextColorProperty, "Courleur_Solde");
            solde.Children.Add(devise);
            pile.Children.Add(solde);

            return new TabViewItem
            {
                TextColor = Color.LightSlateGray,
                TextColorSelected = Color.White,
                FontSize = 12,
                Text = "Paiement",
                BadgeText = "Bientôt suspendu",
                Content = pile
            };
        }

        /// <summary>
        /// Places one icon glyph at the given cell. The glyph renders only with the "Material" font
        /// family, so the text must be a code point from that font.
        /// </summary>
        private static Label CreerIcone(int ligne, int colonne, string glyphe, double taille, LayoutOptions alignement)
        {
            var icone = new Label
            {
                TextColor = Color.Gray,
                Text = glyphe,
                FontSize = taille,
                FontFamily = "Material",
                HorizontalOptions = alignement,
                VerticalOptions = LayoutOptions.Center
            };
            // Row and column are attached properties read by the parent Grid; the label must be
            // added to a Grid for them to take effect.
            Grid.SetRow(icone, ligne);
            Grid.SetColumn(icone, colonne);
            return icone;
        }

        private static Label CreerTitre(int ligne, string texte)
        {
            var titre = new Label
            {
                FontSize = 16,
                TextColor = Color.DarkSlateGray,
                FontAttributes = FontAttributes.Bold,
                Text = texte
            };
            Grid.SetRow(titre, ligne);
            Grid.SetColumn(titre, 2);
            // The grid has only three columns, so a span of 2 from column 2 runs past the last
            // one; Grid clamps this and the title simply fills the star column.
            Grid.SetColumnSpan(titre, 2);
            return titre;
        }

        /// <summary>
        /// Builds a two-part label: a fixed grey caption followed by a bold italic span bound to
        /// the given path on the popup's binding context. The span inherits that context through
        /// the label, so the path must name a property of the view model.
        /// </summary>
        private static Label CreerDetail(int ligne, string libelle, string chemin, bool centrerTexte = true)
        {
            var valeur = new Span
            {
                FontSize = 16,
                TextColor = Color.SlateGray,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
            // Only the value span is bound; the caption text stays fixed, so a missing or null
            // property shows just the caption.
            valeur.SetBinding(Span.TextProperty, chemin);

            var detail = new Label
            {
                Margin = new Thickness(10, 0, 0, 0),
                FormattedText = new FormattedString
                {
                    Spans =
                    {
                        new Span { Text = libelle, FontSize = 15, TextColor = Color.Gray },
                        valeur
                    }
                }
            };
            if (centrerTexte)
                detail.VerticalTextAlignment = TextAlignment.Center;
            else
                detail.HorizontalOptions = LayoutOptions.FillAndExpand;

            Grid.SetRow(detail, ligne);
            Grid.SetColumn(detail, 2);
            Grid.SetColumnSpan(detail, 2);
            return detail;
        }
    }
  }
