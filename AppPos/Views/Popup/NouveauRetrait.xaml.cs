/*
 * Builds, in code, a popup for a withdrawal request, with a read-only "Retours" tab of bound
 * values and a "Paiement" tab where the user picks a mode and types a phone number and an amount.
 * The OK handler checks the number and takes its three-digit prefix. It maps that prefix through
 * Data.Operateur_Plage_Numero to an operator, then to a Data.ModePaiement flagged Retrait, and
 * stores that mode's Id in the static ID_Mode_Paiement before asking for confirmation. Confirming
 * calls OKAction, which posts to the withdrawal route, or OKPaiementOrmo, which dials a code.
 * Data.PopUpIsOpen is the shared flag: Show sets it to block a second popup, and the cancel and
 * confirm paths clear it.
 */
using AppPos.Models;
using AppPos.Service;
using AppPos.ViewsModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppPos.UserControls;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Pages;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.UI.Views;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms.Xaml;

namespace AppPos.Views.Popup
{
    public partial class NouveauRetrait : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// View model set as BindingContext; the Liste_Mode, SSolde, Courleur_Solde and
        /// return-detail bindings below resolve against it.
        /// </summary>
        RetraitVM vm;
        /// <summary>
        /// Controls are assigned while the tree is built and must exist before Setup attaches
        /// handlers or Show touches them.
        /// </summary>
        Button CancelBtn, OkBtn;
        CollectionView collectionView;
        IconeEntry Numero_Telephone;
        ImageEntry Montant;
        StackLayout PaiementORMO;
        Label SoldeLabel;
        /// <summary>
        /// Static, so it outlives each popup instance. Both the OK handler and the radio-button
        /// handler write it, and OKAction reads whichever value was written last.
        /// </summary>
        public static int ID_Mode_Paiement = 0;
        /// <summary>
        /// Optional callback run after a confirmed operation; null is allowed.
        /// </summary>
        Action okendaction;
        public NouveauRetrait(Action OkEndAction = null)
        {
            // Stored first so the confirm paths can invoke it later.
            okendaction = OkEndAction;
            InitializeComponent();
            // Must follow InitializeComponent, because Setup subscribes to OkBtn and CancelBtn,
            // which are null until the tree is built.
            Setup();
        }
        void Setup()
        {
            // Tapping the dimmed background does not dismiss, so the popup closes only through the
            // cancel or confirm paths that clear Data.PopUpIsOpen.
            this.CloseWhenBackgroundIsClicked = false;
            // Disables the button for the length of the checks. Each failing check shows a
            // warning, re-enables the button and returns before anything is stored.
            OkBtn.Clicked += (s,e)=>
            {
                ((Button)s).IsEnabled = false;
                if (string.IsNullOrWhiteSpace(Numero_Telephone.Value) || (string.IsNullOrEmpty(Numero_Telephone.Value)))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le numéro à débiter!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // Only spaces are stripped, so "691 23 45 67" gives "691234567" of length 9; any
                // other separator changes the length and fails.
                if ((Numero_Telephone.Value.Replace(" ", "")).Length != 9)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le format du numero est incorrect!");
                    ((Button)s).IsEnabled =true;
                    return;
                }
                string CompteStringIn = Numero_Telephone.Value.Replace(" ","");
                // The first three digits of the 9-digit number select the operator. They must
                // match an Operateur_Plage_Numero.Debut exactly. For example "691 23 45 67"
                // becomes 691. Non-digit characters leave 0, which matches no range.
                int.TryParse(CompteStringIn.Substring(0, 3), out int intNumeroTelephoneDebiter);
                // Without this guard, the FirstOrDefault below would return 0 for an unknown
                // prefix and look up modes for operator 0.
                if ((from c in Data.Operateur_Plage_Numero where c.Debut == intNumeroTelephoneDebiter select c.ID_Operateur).Count() == 0)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le numéro renseigné ne correspond à aucun mode de paiement.");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // If several ranges share the same Debut, the first one in
                // Data.Operateur_Plage_Numero decides the operator.
                int id_operateur = (from c in Data.Operateur_Plage_Numero where c.Debut == intNumeroTelephoneDebiter select c.ID_Operateur).FirstOrDefault();
                // Only modes with Retrait set qualify, and the first one in sequence order is
                // taken.
                var modepaiement = (from c in Data.ModePaiement where c.ID_Operateur == id_operateur && c.Retrait select c).FirstOrDefault();
                if (modepaiement == null)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Retrait impossible pour cet opérateur.");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // Written before the amount is checked, so a later failure still leaves this mode
                // in the static field.
                ID_Mode_Paiement = modepaiement.Id;
                if (string.IsNullOrWhiteSpace(Montant.Value) || (string.IsNullOrEmpty(Montant.Value)))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le montant à recharger!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                double Montant_double = 0;
                // Spaces are removed before parsing, so "10 000" reads as 10000; parsing follows
                // the current culture.
                if (!double.TryParse(Montant.Value.Replace(" ", ""), out Montant_double))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le montant saisi est incorrect.");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // Zero and negative amounts are refused even though they parse.
                if (Montant_double <= 0)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le montant saisi est incorrect.");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                string Devise = Data.globalData.Devise;
                ((Button)s).IsEnabled = true;
                // Mode 5 gets a summary with a zero fee and leads to OKAction; every other mode
                // shows a dial code built from the amount and leads to OKPaiementOrmo. The amount
                // is parsed again here and passed through SeparateurMillier for display only.
                if(ID_Mode_Paiement == 5)
                    MessageDialog.Show(MessageDialogType.Confirmation, "Confirmation Paiement & fusion " +
                    $"@ {modepaiement.Libelle} & {FormatNumeroTelephone.FormatNumero(Numero_Telephone.Value.Replace(" ", ""))} @ Montant & {SeparateurMillier.Separateur(double.Parse(Montant.Value.Replace(" ", "")))} {Devise} @ Frais & 0 {Devise} ",true, OKAction, CancelAction, true);
                else
                    MessageDialog.Show(MessageDialogType.Confirmation, $"Code : *144*6*479790*{SeparateurMillier.Separateur(double.Parse(Montant.Value.Replace(" ", "")))}# & fusion " +
                    $" @ {modepaiement.Libelle} & {FormatNumeroTelephone.FormatNumero(Numero_Telephone.Value.Replace(" ", ""))} @ Montant & {SeparateurMillier.Separateur(double.Parse(Montant.Value.Replace(" ", "")))} {Devise} ", true, OKPaiementOrmo, CancelAction, true);
            };
            // Clears the flag before popping so that Show can open a new popup once this one is
            // gone.
            CancelBtn.Clicked += async (s,e)=>
            {
                Data.PopUpIsOpen = false;
                await Navigation.PopPopupAsync(true).ConfigureAwait(false);
            };
        }


        /// <summary>
        /// Opens only when no popup is flagged as open, and sets the flag before building so a
        /// second call during construction is refused.
        /// </summary>
        public static void Show(Action OkEndAction = null)
        {
            if (!Data.PopUpIsOpen)
            {
                Data.PopUpIsOpen = true;
                var PopUp = new NouveauRetrait(OkEndAction);
                // With a negative balance the label turns red and the amount is prefilled with its
                // absolute value, for example a Solde of -15000 gives "15000".
                if (Data.dataEvtetix.Solde < 0)
                {
                    PopUp.SoldeLabel.TextColor = Color.Red;
                    PopUp.Montant.Value = Math.Abs(Data.dataEvtetix.Solde).ToString();
                }
                // The push is not awaited, so Show returns before the opening animation ends.
                Application.Current.MainPage.Navigation.PushPopupAsync(PopUp,true);
            }
        }

        /// <summary>
        /// Confirm path for the API withdrawal; as an async void handler, its failures surface only
        /// through the catch below.
        /// </summary>
        public async void OKAction()
        {
            try
            {
                Data.PopUpIsOpen = false;
                DepotM model = new DepotM();
                model.ID_Client = Data.userData.ID_Client;
                // Amount and number are each encrypted separately, after spaces are removed.
                model.Montant = Cryptage_Decryptage.Encrypt(Montant.Value.Replace(" ", ""));
                model.Numero = Cryptage_Decryptage.Encrypt(Numero_Telephone.Value.Replace(" ", ""));
                // The cast keeps only the low byte, so an Id above 255 would wrap around.
                model.ID_Mode = (byte)ID_Mode_Paiement;
                // The loader covers only the network call and is hidden before the response is
                // read.
                Loader.Show();
                HttpResponseMessage response = await ApiCaller.Post(ApiRoutes.Retrait, model);
                Loader.Hide();
                if (response.IsSuccessStatusCode)
                {
                    // Remembers the number under "Paiement_id_" plus the mode Id, which
                    // Produit_CheckedChanged reads back to prefill the field.
                    Preferences.Set("Paiement_id_" + ID_Mode_Paiement.ToString(), Numero_Telephone.Value.Replace(" ", ""));
                    // The success body supplies the element Id and message that are recorded with
                    // the operation.
                    ItemElement item = JsonConvert.DeserializeObject<ItemElement>(await response.Content.ReadAsStringAsync());
                    // The amount is parsed as validation did, then cut to a whole number.
                    await Operation.SetEvtetix(ID_Mode_Paiement, (int)double.Parse(Montant.Value.Replace(" ", "")), 
                        (int)double.Parse(Montant.Value.Replace(" ", "")), Numero_Telephone.Value.Replace(" ", ""), item.ID_Element,
                        item.Message, "", 2, 0, DateTime.Now, DateTime.Now);
                    // The callback runs before the popups are dismissed.
                    okendaction?.Invoke();
                    // Pops every open popup, not just this one.
                    await Navigation.PopAllPopupAsync(true).ConfigureAwait(false);
                    
                }
                else
                {
                    // Three status codes get fixed messages; any other failure status is read as a
                    // Message_RetourM body and its Message is shown.
                    if (response.StatusCode == HttpStatusCode.BadGateway)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                        return;
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Mauvaise requette!");
                        return;
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, $"Accès interdit ");
                        return;
                    }
                    Models.Message_RetourM rslt = JsonConvert.DeserializeObject<Models.Message_RetourM>(await response.Content.ReadAsStringAsync());
                    MessageDialog.Show(MessageDialogType.Warning, "Echec : " + rslt.Message);
                }              
            }
            catch (Exception)
            {
                // Any exception, including a body that does not deserialize, ends in this single
                // generic warning.
                MessageDialog.Show(MessageDialogType.Warning, "Echec Creation ");
            }
        }

        /// <summary>
        /// Confirm path for the other modes: it opens the phone dialer with a code and sends
        /// nothing to the server.
        /// </summary>
        public async void OKPaiementOrmo()
        {
            try
            {
                Data.PopUpIsOpen = false;
                // The amount is inserted raw into a USSD dial string. Only spaces are removed,
                // with no thousands formatting, unlike the confirmation text. The code is escaped,
                // so its closing '#' is not read as the start of a URI fragment.
                await Launcher.OpenAsync("tel:" + Uri.EscapeDataString(string.Format("*144*6*479790*{0}#", Montant.Value.Replace(" ", ""))));
                // Runs once the dialer has been launched, whether or not the user places the call.
                okendaction?.Invoke();
                await Navigation.PopAllPopupAsync(true).ConfigureAwait(false);
            }
            catch (ArgumentNullException)
            {}
            catch (Exception)
            {}
        }

        /// <summary>
        /// Runs when the confirmation dialog is cancelled; it clears only the flag, and this popup
        /// stays on screen.
        /// </summary>
        public void CancelAction()
        {
            Data.PopUpIsOpen = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();  
            // Puts the cursor in the phone field each time the popup appears.
            Numero_Telephone.SetFocus();
        }

        /// <summary>
        /// Every radio button built by the item template uses this handler. It fires both when a
        /// button is checked and when it is unchecked, and only the checked case acts.
        /// </summary>
        void Produit_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            if (btn.IsChecked)
            {
                // The button's Value is bound to the item's Id, so its text is parsed back into
                // the mode number.
                ID_Mode_Paiement = int.Parse(btn.Value.ToString());
                // Prefills the number last saved for this mode; a missing or blank stored value
                // clears the field.
                if (Preferences.ContainsKey("Paiement_id_" + ID_Mode_Paiement.ToString()))
                {
                    string NumeroMemoire = Preferences.Get("Paiement_id_" + ID_Mode_Paiement.ToString(), "");
                    if (string.IsNullOrEmpty(NumeroMemoire) || string.IsNullOrWhiteSpace(NumeroMemoire))
                        Numero_Telephone.Value = "";
                    else
                        Numero_Telephone.Value = NumeroMemoire;
                }
                else Numero_Telephone.Value = "";
                // Mode 5 shows the number, amount and OK controls. Any other mode hides them and
                // shows the instruction panel instead, so OK cannot be pressed.
                if (ID_Mode_Paiement == 5)
                {
                    OkBtn.IsVisible = true;
                    Montant.IsVisible = true;
                    Numero_Telephone.IsVisible = true;
                    PaiementORMO.IsVisible = false;
                }
                else
                {
                    OkBtn.IsVisible = false;
                    Montant.IsVisible = false;
                    Numero_Telephone.IsVisible = false;
                    PaiementORMO.IsVisible = true;
                }
            }
        }

        /// <summary>
        /// Replaces a XAML load by building the whole tree by hand. The view model is bound first
        /// so that every binding set later resolves against it. The result is a grid whose card
        /// holds a header with the close button and a two-tab view. OkBtn sits below the card, and
        /// its negative top margin pulls it up over the card's lower edge.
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

        /// <summary>
        /// Builds the "Retours" tab: a grid with two 30-wide icon columns and a star column for
        /// text, plus one row per header or detail line.
        /// </summary>
        private TabViewItem CreerOngletRetours()
        {
            var grille = new Grid { Margin = new Thickness(0, 20, 0, 0) };
            grille.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            grille.ColumnDefinitions.Add(new ColumnDefinition { Width = 30 });
            grille.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Star });
            // The two 50-high rows hold the code-return lines, which are laid out differently from
            // the rest.
            foreach (var hauteur in new double[] { 30, 30, 50, 30, 30, 30, 30, 50, 30 })
                grille.RowDefinitions.Add(new RowDefinition { Height = hauteur });

            // Section headers put a larger icon in column 0, while detail lines put a smaller one
            // in column 1.
            grille.Children.Add(CreerIcone(0, 0, "\uE937", 30, LayoutOptions.End));
            grille.Children.Add(CreerTitre(0, "RETOUR ORANGE MONEY"));
            grille.Children.Add(CreerIcone(1, 1, "\uE892", 20, LayoutOptions.Center));
            grille.Children.Add(CreerDetail(1, "Numéro de retour : ", "Numero_Retour_Ormo"));
            grille.Children.Add(CreerIcone(2, 1, "\uE892", 20, LayoutOptions.Center));
            // Passing false makes this line fill horizontally instead of being centered
            // vertically.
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

            // The tab's text and badge are fixed; only the detail values in the grid come from
            // bindings.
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

        /// <summary>
        /// Builds the "Paiement" tab and assigns collectionView, Numero_Telephone, Montant,
        /// PaiementORMO and SoldeLabel as a side effect, so it must run before Setup or Show uses
        /// them.
        /// </summary>
        private TabViewItem CreerOngletPaiement()
        {
            var pile = new StackLayout { Margin = new Thickness(0, 15, 0, 0) };

            // Mode items are laid out in two columns inside an 80-high area.
            collectionView = new CollectionView
            {
                StyleId = "collectionView",
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 80,
                ItemsLayout = new GridItemsLayout(ItemsLayoutOrientation.Vertical) { Span = 2 },
                ItemTemplate = CreateProduitTemplate()
            };
            // Each item in Liste_Mode must expose Source, Id and Libelle for the template bindings
            // to fill.
            collectionView.SetBinding(ItemsView.ItemsSourceProperty, "Liste_Mode");
            pile.Children.Add(collectionView);

            Numero_Telephone = new IconeEntry { StyleId = "Numero_Telephone" };
            Numero_Telephone.SetValue(IconeEntry.TitleColorProperty, Color.Black);
            Numero_Telephone.SetValue(IconeEntry.TitleProperty, "Numéro du retrait : ");
            Numero_Telephone.SetValue(IconeEntry.PlaceholderProperty, "Numéro du retrait ... ");
            Numero_Telephone.SetValue(IconeEntry.IsSeparatedProperty, true);
            Numero_Telephone.SetValue(IconeEntry.IconeSourceProperty, "@drawable/outline_call_24");
            // Telephone keyboard for the number; the amount uses a numeric one.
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

            // Starts hidden; Produit_CheckedChanged shows it for every mode but 5.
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
            // This pattern is fixed text; the code actually dialed is built from the amount in
            // OKPaiementOrmo.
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

            // Text and color are bound, though Show may set the color directly when the balance is
            // negative.
            SoldeLabel = new Label
            {
                StyleId = "SoldeLabel",
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center,
                FontSize = 15,
                FontFamily = "BoldFont"
            };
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
            // The currency label shares the balance's bound color so both change together.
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
        /// Creates a glyph label in the Material font and places it at the given row and column.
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
            Grid.SetRow(icone, ligne);
            Grid.SetColumn(icone, colonne);
            return icone;
        }

        /// <summary>
        /// Places a bold header text in column 2 of the given row.
        /// </summary>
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
            Grid.SetColumnSpan(titre, 2);
            return titre;
        }

        /// <summary>
        /// Combines a fixed caption span with a span bound to the given path, which resolves
        /// against the inherited BindingContext.
        /// </summary>
        private static Label CreerDetail(int ligne, string libelle, string chemin, bool centrerTexte = true)
        {
            var valeur = new Span
            {
                FontSize = 16,
                TextColor = Color.SlateGray,
                FontAttributes = FontAttributes.Bold | FontAttributes.Italic
            };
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
            // The default centers the text vertically; false makes the label fill horizontally
            // instead.
            if (centrerTexte)
                detail.VerticalTextAlignment = TextAlignment.Center;
            else
                detail.HorizontalOptions = LayoutOptions.FillAndExpand;

            Grid.SetRow(detail, ligne);
            Grid.SetColumn(detail, 2);
            Grid.SetColumnSpan(detail, 2);
            return detail;
        }

        /// <summary>
        /// The template is invoked once per item, so each item gets its own radio button and
        /// handler subscription.
        /// </summary>
        private DataTemplate CreateProduitTemplate()
        {
            return new DataTemplate(() =>
            {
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

                // Both this background image and the logo inside the button bind to the same
                // Source.
                var fond = new Image
                {
                    Scale = 1,
                    HorizontalOptions = LayoutOptions.Center,
                    VerticalOptions = LayoutOptions.Center
                };
                fond.SetBinding(Image.SourceProperty, "Source");
                grille.Children.Add(fond);

                // The shared GroupName makes the mode buttons mutually exclusive across all items.
                var produit = new RadioButton
                {
                    HorizontalOptions = LayoutOptions.Center,
                    BackgroundColor = Color.Transparent,
                    GroupName = "prod",
                    ControlTemplate = (ControlTemplate)TrouverRessource("ThemeRadioTemplate")
                };
                // Checking one mode runs Produit_CheckedChanged, which sets the static mode Id and
                // changes which inputs are visible.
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
                identifiant.SetBinding(Label.TextProperty, "Id");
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
        /// Searches the page's resources first, then the application's, and returns null when
        /// neither holds the key.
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
