using Xamarin.Forms;
using AppPos.ViewsModels;

namespace AppPos.Views
{
    public partial class Home : ContentPage
    {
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
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("Auto,*")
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

            var CollectionViewPos = new Grid
            {
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("90,110,*"),
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,*,*,*"),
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
            CollectionViewPos.Children.Add(FraLine);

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
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("40,*"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("35,*")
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
            CollectionViewPos.Children.Add(FraSolde);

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
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("40,*"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("35,*")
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
            CollectionViewPos.Children.Add(FraCommission);

            var GridActions = new Grid
            {
                ColumnDefinitions = (ColumnDefinitionCollection)new ColumnDefinitionCollectionTypeConverter().ConvertFromInvariantString("*,*,*,*"),
                RowDefinitions = (RowDefinitionCollection)new RowDefinitionCollectionTypeConverter().ConvertFromInvariantString("50,*"),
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

            CollectionViewPos.Children.Add(GridActions);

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
                ItemTemplate = new DataTemplate(() =>
                {
                    var image = new Image();
                    image.SetBinding(Image.SourceProperty, "Url_Logo");
                    var labelTitle = new Label { FontAttributes = FontAttributes.Bold, TextColor = Color.Black };
                    labelTitle.SetBinding(Label.TextProperty, "Opt_Name");

                    var frameLogo = new Frame
                    {
                        HasShadow = true,
                        Padding = 3,
                        HorizontalOptions = LayoutOptions.Center,
                        VerticalOptions = LayoutOptions.Center,
                        HeightRequest = 50,
                        WidthRequest = 50,
                        CornerRadius = 40,
                        Content = new ContentView { Content = image, BackgroundColor = Color.Transparent, Padding = 0, Margin = 0 }
                    };
                    frameLogo.SetDynamicResource(VisualElement.BackgroundColorProperty, "PrimaryColor");

                    StackLayout stackLayout = new StackLayout()
                    {
                        Padding = 05,
                        Spacing = 0,
                        Margin = 0,
                        Orientation = StackOrientation.Vertical,
                        Children = { frameLogo, labelTitle }
                    };
                    var frame = new Frame
                    {
                        Padding = new Thickness(0),
                        HasShadow = false,
                        CornerRadius = 5,
                        WidthRequest = 70,
                        HeightRequest = 90,
                        IsClippedToBounds = true,
                        Content = new Grid
                        {
                            BackgroundColor = Color.Transparent,
                            Padding = new Thickness(0),
                            Margin = new Thickness(0),
                            RowDefinitions =
                            {
                                new RowDefinition { Height = GridLength.Auto }
                            },
                            ColumnDefinitions =
                            {
                                new ColumnDefinition { Width = GridLength.Star }
                            },
                            Children =
                            {
                                stackLayout
                            }
                        }
                    };
                    frame.SetDynamicResource(Frame.BorderColorProperty, "SecondaryColor");
                    frame.SetDynamicResource(VisualElement.BackgroundColorProperty, "SecondaryColor");

                    return frame;
                })
            };
            listView.SetBinding(ItemsView.ItemsSourceProperty, "Operations");
            StackOperations.Children.Add(listView);

            CollectionViewPos.Children.Add(StackOperations);

            Content = CollectionViewPos;
        }
    }
}
