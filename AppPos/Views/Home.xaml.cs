/*
 * Builds the home page in code around one HomeVM set as binding context: a theme toggle and title
 * in the shell bar, balance and commission tiles that react to single and double taps, four action
 * buttons, and a card list bound to Operations. Each appearance asks the view model to refresh,
 * resets Data.PopUpIsOpen, colours the balance by the sign of Data.dataEvtetix.Solde and may show
 * the pending Data.Message once. Each disappearance disposes the view model. Item cards are
 * coloured by a converter that receives the list view itself, so the card template depends on the
 * listView field being set. A private Android-only action opens the store listing in the external
 * browser.
 */
using System;
using System.Globalization;
using AppPos.ViewsModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppPos.Models;
using AppPos.Views.Popup;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Diagnostics;
using Rg.Plugins.Popup.Extensions;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        /// <summary>
        /// Created in InitializeComponent before anything binds to it. OnAppearing drives its
        /// refresh calls and OnDisappearing disposes it.
        /// </summary>
        HomeVM vm;
        /// <summary>
        /// Knob of the theme switch. Its HorizontalOptions is bound to the view model's Position,
        /// so its place inside FraMenu follows that value.
        /// </summary>
        Frame Fra;
        /// <summary>
        /// Kept as a field because OnAppearing sets its TextColor directly. The colour is not
        /// bound, so it reflects the balance only as of the last appearance.
        /// </summary>
        Label Lsolde;
        /// <summary>
        /// Kept as a field so each item card can pass it to the colour converter as the binding
        /// parameter.
        /// </summary>
        CollectionView listView;

        public Home()
        {
            InitializeComponent();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // The view model is disposed before the popup flag is reset.
            vm.Dispose();
            // Leaving the page marks popups as closed.
            Data.PopUpIsOpen = false;
        }

        private void CancelAction()
        {
            // Has no effect; it returns at once.
            return;
        }

        private async void OKAction()
        {
            var market = "";
            var country = RegionInfo.CurrentRegion.Name.ToLower();
            if (Device.RuntimePlatform == Device.Android)
            {
                market = @"https://play.google.com/store/apps/details?id=APP_PACKAGE_ID";
            }

            // External mode opens the store page outside the app; other platforms have none.
            if (market != "")
                await Browser.OpenAsync(market, BrowserLaunchMode.External);
        }

        /// <summary>
        /// async void override: the framework does not await it, so the method returns to its
        /// caller at the first await and any exception escaping the try would go unobserved.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                vm.Update_ViewAsync();
                vm.OnRefreshAsync();
                Data.PopUpIsOpen = false;
                vm.SetNVisibilitySolde();
                vm.SetNVisibilityCommission();
                // Only a strictly negative balance turns red. Zero counts as non-negative and
                // stays black.
                if (Data.dataEvtetix.Solde < 0)
                {
                    Lsolde.TextColor = Color.Red;
                }
                else
                {
                    Lsolde.TextColor = Color.Black;
                }
                // Empty and whitespace-only messages are both skipped. For example, a Message of "
                // " never opens the dialog even when Display_Message is set.
                if (Data.Display_Message && !string.IsNullOrEmpty(Data.Message) && !string.IsNullOrWhiteSpace(Data.Message))
                {
                    // The dialog waits 1.5 s after the page appears. The flag is cleared before it
                    // shows, so the message appears only once.
                    await Task.Delay(1500);
                    Data.Display_Message = false;
                    MessageDialog.Show(MessageDialogType.Success, Data.Message);
                }
                // base.OnAppearing runs last, after the 1.5 s wait when a message is pending. It
                // is skipped if any step above throws.
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                // Errors only go to debug output. The page keeps whatever state the steps before
                // the failure left.
                Debug.WriteLine(ex.Message);
            }
        }

        /// <summary>
        /// Builds the page in code; BindingContext is set before bindings resolve against HomeVM.
        /// </summary>
        private void InitializeComponent()
        {
            vm = new HomeVM();

            Shell.SetNavBarIsVisible(this, true);
            this.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

            Resources.Add("IndexToColorConverterGrid", new Service.IndexToColorConverter
            {
                EvenColor = Color.FromRgb(242, 239, 222),
                OddColor = Color.FromRgb(234, 234, 237)
            });

            BindingContext = vm;

            Grid LyaoutMenu = new Grid()
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Auto }, new ColumnDefinition { Width = GridLength.Star } }
            };

            var tapTheme = new TapGestureRecognizer();
            tapTheme.SetBinding(TapGestureRecognizer.CommandProperty, "ThemeCMD");
            var StackMenu = new StackLayout
            {
                Margin = new Thickness(13),
                HorizontalOptions = LayoutOptions.StartAndExpand,
                VerticalOptions = LayoutOptions.Start
            };
            StackMenu.GestureRecognizers.Add(tapTheme);

            var FraMenu = new Frame
            {
                CornerRadius = 50,
                HeightRequest = 40,
                WidthRequest = 60,
                HasShadow = true,
                HorizontalOptions = LayoutOptions.Start,
                Padding = 2,
                Margin = 0,
                IsClippedToBounds = true
            };
            FraMenu.SetDynamicResource(Frame.BorderColorProperty, "SecondaryColor");
            FraMenu.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");

            Fra = new Frame
            {
                CornerRadius = 60,
                HasShadow = true,
                HeightRequest = 40,
                WidthRequest = 40,
                VerticalOptions = LayoutOptions.Center,
                Padding = new Thickness(0),
                IsClippedToBounds = true
            };
            Fra.SetBinding(View.HorizontalOptionsProperty, "Position");

            var lblTheme = new Label
            {
                FontSize = 25,
                FontFamily = "Material",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblTheme.SetDynamicResource(Label.TextColorProperty, "SecondaryColor");
            lblTheme.SetBinding(Label.TextProperty, "ThemeIcone");

            Fra.Content = lblTheme;
            FraMenu.Content = Fra;
            StackMenu.Children.Add(FraMenu);
            LyaoutMenu.Children.Add(StackMenu);

            Label lblNavBar = new Label
            {
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Style = (Style)Application.Current.Resources["NavBarTitel"],
            };
            Grid.SetColumn(lblNavBar, 1);
            lblNavBar.SetBinding(Label.TextProperty, "Nom");
            LyaoutMenu.Children.Add(lblNavBar);
            Shell.SetTitleView(this, LyaoutMenu);

            foreach (var (texte, commande) in new[] { ("Notifications", "NotificationCMD"), ("Inviter", "InviterCMD"), ("Nous écrire", "EcrireCMD") })
            {
                var menu = new ToolbarItem { Text = texte, Order = ToolbarItemOrder.Secondary };
                menu.SetBinding(MenuItem.CommandProperty, commande);
                ToolbarItems.Add(menu);
            }

            var GridPage = new Grid
            {
                RowDefinitions = { new RowDefinition { Height = new GridLength(90) }, new RowDefinition { Height = new GridLength(110) }, new RowDefinition { Height = GridLength.Star } },
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } },
                Margin = new Thickness(0, 40, 0, 0),
                Padding = new Thickness(0),
                RowSpacing = 0,
                BackgroundColor = Color.Transparent
            };

            var FraLine = new Frame
            {
                Margin = new Thickness(0),
                VerticalOptions = LayoutOptions.End,
                HeightRequest = 10,
                BackgroundColor = Color.White,
                CornerRadius = 2
            };
            Grid.SetRow(FraLine, 0);
            Grid.SetColumnSpan(FraLine, 4);
            GridPage.Children.Add(FraLine);

            var FraSolde = new Frame
            {
                HeightRequest = 50,
                Margin = new Thickness(8, 0, 4, 10),
                Padding = new Thickness(5, 5, 5, 0),
                BackgroundColor = Color.White,
                CornerRadius = 5
            };
            Grid.SetRow(FraSolde, 0);
            Grid.SetColumn(FraSolde, 0);
            Grid.SetColumnSpan(FraSolde, 2);
            FraSolde.SetDynamicResource(Frame.BorderColorProperty, "PrimaryColor");

            var tapUpdateSolde = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            tapUpdateSolde.SetBinding(TapGestureRecognizer.CommandProperty, "Update_Data_Cmd");
            FraSolde.GestureRecognizers.Add(tapUpdateSolde);
            var tapSolde = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapSolde.SetBinding(TapGestureRecognizer.CommandProperty, "VisibilitySolde");
            FraSolde.GestureRecognizers.Add(tapSolde);

            var GridSolde = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(40) }, new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = { new RowDefinition { Height = new GridLength(35) }, new RowDefinition { Height = GridLength.Star } }
            };

            var lblSoldeIcone = new Label
            {
                BackgroundColor = Color.Transparent,
                FontSize = 30,
                FontFamily = "Material",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblSoldeIcone.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            lblSoldeIcone.SetBinding(Label.TextProperty, "SoldeVisibilityIcone");
            GridSolde.Children.Add(lblSoldeIcone);

            var lblDisponible = new Label
            {
                Text = "Disponible ",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(lblDisponible, 1);
            GridSolde.Children.Add(lblDisponible);

            Lsolde = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                FontAttributes = FontAttributes.Italic,
                FontSize = 18,
                FontFamily = "LightFont",
                TextColor = Color.Black
            };
            Grid.SetRow(Lsolde, 1);
            Grid.SetColumnSpan(Lsolde, 2);
            Lsolde.SetBinding(Label.TextProperty, "Solde");
            GridSolde.Children.Add(Lsolde);

            FraSolde.Content = GridSolde;
            GridPage.Children.Add(FraSolde);

            var FraCommission = new Frame
            {
                HeightRequest = 50,
                Margin = new Thickness(4, 0, 8, 10),
                Padding = new Thickness(5),
                CornerRadius = 5,
                BackgroundColor = Color.White
            };
            Grid.SetRow(FraCommission, 0);
            Grid.SetColumn(FraCommission, 2);
            Grid.SetColumnSpan(FraCommission, 2);
            FraCommission.SetDynamicResource(Frame.BorderColorProperty, "PrimaryColor");

            var tapUpdateCommission = new TapGestureRecognizer { NumberOfTapsRequired = 2 };
            tapUpdateCommission.SetBinding(TapGestureRecognizer.CommandProperty, "Commission");
            FraCommission.GestureRecognizers.Add(tapUpdateCommission);
            var tapCommission = new TapGestureRecognizer { NumberOfTapsRequired = 1 };
            tapCommission.SetBinding(TapGestureRecognizer.CommandProperty, "VisibilityCommission");
            FraCommission.GestureRecognizers.Add(tapCommission);

            var GridCommission = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = new GridLength(40) }, new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = { new RowDefinition { Height = new GridLength(35) }, new RowDefinition { Height = GridLength.Star } }
            };

            var lblCommissionIcone = new Label
            {
                BackgroundColor = Color.Transparent,
                FontSize = 30,
                FontFamily = "Material",
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center
            };
            lblCommissionIcone.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");
            lblCommissionIcone.SetBinding(Label.TextProperty, "CommissionVisibilityIcone");
            GridCommission.Children.Add(lblCommissionIcone);

            var lblCommission = new Label
            {
                Text = "Commission ",
                FontSize = 14,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };
            Grid.SetColumn(lblCommission, 1);
            GridCommission.Children.Add(lblCommission);

            var lblCommissionA = new Label
            {
                HorizontalOptions = LayoutOptions.End,
                FontSize = 20,
                FontFamily = "LightFont",
                TextColor = Color.Black
            };
            Grid.SetRow(lblCommissionA, 1);
            Grid.SetColumnSpan(lblCommissionA, 2);
            lblCommissionA.SetBinding(Label.TextProperty, "CommissionA");
            GridCommission.Children.Add(lblCommissionA);

            FraCommission.Content = GridCommission;
            GridPage.Children.Add(FraCommission);

            var GridActions = new Grid
            {
                ColumnDefinitions = { new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star }, new ColumnDefinition { Width = GridLength.Star } },
                RowDefinitions = { new RowDefinition { Height = new GridLength(50) }, new RowDefinition { Height = GridLength.Star } },
                BackgroundColor = Color.White,
                Padding = new Thickness(5, 25, 5, 5),
                Margin = new Thickness(-5, -10, -5, 0)
            };
            Grid.SetRow(GridActions, 1);
            Grid.SetColumnSpan(GridActions, 4);

            Frame ActionButton(string icone, string commande)
            {
                var label = new Label
                {
                    BackgroundColor = Color.Transparent,
                    Text = icone,
                    FontSize = 30,
                    FontFamily = "Material",
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalTextAlignment = TextAlignment.Center
                };
                label.SetDynamicResource(Label.TextColorProperty, "PrimaryColor");

                var tap = new TapGestureRecognizer();
                tap.SetBinding(TapGestureRecognizer.CommandProperty, commande);

                var button = new Frame
                {
                    CornerRadius = 5,
                    HeightRequest = 40,
                    WidthRequest = 45,
                    HasShadow = true,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 2,
                    Margin = 0,
                    BorderColor = Color.Gray,
                    IsClippedToBounds = true,
                    Content = new Frame
                    {
                        CornerRadius = 60,
                        HasShadow = true,
                        HeightRequest = 40,
                        WidthRequest = 40,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        Padding = 0,
                        IsClippedToBounds = true,
                        Content = label
                    }
                };
                button.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");
                button.GestureRecognizers.Add(tap);
                return button;
            }

            GridActions.Children.Add(ActionButton("\U0000E8a1", "Retrait"), 0, 0);

            var FraPdv = ActionButton("\U0000e729", "AchatPDV");
            FraPdv.SetBinding(VisualElement.IsEnabledProperty, "Activer_Pos");
            GridActions.Children.Add(FraPdv, 1, 0);

            GridActions.Children.Add(ActionButton("\U0000e333", "Canal"), 2, 0);
            GridActions.Children.Add(ActionButton("\U0000e7fd", "AchatStk"), 3, 0);

            GridActions.Children.Add(new Label { Text = "Paiement", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center }, 0, 1);
            var lblPdv = new Label { Text = "Pdv", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center };
            lblPdv.SetBinding(VisualElement.IsEnabledProperty, "Activer_Pos");
            GridActions.Children.Add(lblPdv, 1, 1);
            GridActions.Children.Add(new Label { Text = "Canal +", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center }, 2, 1);
            GridActions.Children.Add(new Label { Text = "Client", FontAttributes = FontAttributes.Bold, HorizontalOptions = LayoutOptions.Center }, 3, 1);

            GridPage.Children.Add(GridActions);

            var StackOperations = new StackLayout
            {
                BackgroundColor = Color.White
            };
            Grid.SetRow(StackOperations, 2);
            Grid.SetColumnSpan(StackOperations, 4);

            listView = new CollectionView
            {
                Margin = 5,
                SelectionMode = SelectionMode.None,
                EmptyView = "Aucune opération dispoble",
                BackgroundColor = Color.White,
                ItemTemplate = CreateItemTemplate()
            };
            listView.SetBinding(ItemsView.ItemsSourceProperty, "Operations");
            StackOperations.Children.Add(listView);

            GridPage.Children.Add(StackOperations);

            Content = GridPage;
        }

        /// <summary>
        /// Looks in the page's resources first, then the application's. Returns null when the key
        /// is in neither, so a missing style leaves the default look and a missing converter leaves
        /// the background binding without conversion.
        /// </summary>
        private object FindStaticResource(string key)
        {
            // InitializeComponent adds IndexToColorConverterGrid to the page resources, so that
            // key is found here. The style keys are not added to the page, so they resolve from
            // the application resources or give null.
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
            // This method runs inside listView's own object initializer, while the field is still
            // unassigned. The lambda reads the field only when a cell is built, after the
            // assignment, so the converter parameter refers to the list.
            return new DataTemplate(() =>
            {
                // BorderColor is a local value, so it stays gray even if the EntryFrame style sets
                // a border colour.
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

                // The Auto column sizes to the number, so the right-aligned quantity in the star
                // column sits at the card's right edge. The two star rows split the height evenly
                // between that top line and the footer.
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
                // Column 1 is the star column between the 40-wide image and the 30-wide icon.
                Grid.SetColumn(details, 1);

                var numberLabel = new Label { Style = (Style)FindStaticResource("LabelProduct") };
                Grid.SetColumn(numberLabel, 0);
                Grid.SetRow(numberLabel, 0);
                // Number and quantity share row 0 of the details grid.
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
                // This binds to the item's Nom, not the view model's Nom shown in the nav bar
                // title, because inside the template the binding context is each list item.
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
                // Column 2 is the fixed 30-wide slot at the card's right edge.
                Grid.SetColumn(iconLabel, 2);
                iconLabel.SetBinding(Label.TextColorProperty, "Couleur");
                iconLabel.SetBinding(Label.TextProperty, "Image");
                grid.Children.Add(iconLabel);

                // The frame is the template root, so its Show binding hides the whole card,
                // margins and all.
                frame.Content = grid;
                return frame;
            });
        }
    }
}
