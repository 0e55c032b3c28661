/*
 * Backs the home screen: the masked balance and commission, the operations list, theme switching,
 * sharing an invitation, opening a messaging app, and the transaction popups. Balance and
 * commission come from Data.dataEvtetix, either through the Local_DataEvtetix setter, which copies
 * SSolde and STotal_Commission, or directly in the refresh and visibility methods. The transaction
 * popups are given LoadDataWithMesssage as a callback, which shows a success dialog, calls
 * PushServeur.Reconnect and reloads through OnRefreshAsync; a "Hi" message on MessagingCenter
 * triggers the same reload. Update_ViewAsync keeps polling once a minute while items are pending.
 * Theme and masking state are static, so every instance shares them.
 */
using AppPos.Models;
using AppPos.Service;
using AppPos.Themes;
using AppPos.Views;
using AppPos.Views.Popup;
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class HomeVM : BaseVM, IDisposable
    {
        #region proprietes
        /// <summary>
        /// Set true at the start of Update_Data and back to false only in Dispose within this
        /// class.
        /// </summary>
        public static bool UpdateData { get; set; }

        /// <summary>
        /// Holds "Light" or "Dark"; ChangerTheme flips it, and because it is static a new instance
        /// reads the current theme when ThemeIcone and Position are initialized.
        /// </summary>
        public static string ThemesCourant = "Light";

        #region Icone
        public string SoldeVisibilityIcone { get => _SoldeVisibilityIcone; set { _SoldeVisibilityIcone = value; OnPropertyChanged(nameof(SoldeVisibilityIcone)); } }
        /// <summary>
        /// SetNVisibilitySolde switches this between two glyphs according to SoldeIsVisible.
        /// </summary>
        string _SoldeVisibilityIcone = "\uE8F5";

        public string CommissionVisibilityIcone { get => _CommissionVisibilityIcone; set { _CommissionVisibilityIcone = value; OnPropertyChanged(nameof(CommissionVisibilityIcone)); } }
        string _CommissionVisibilityIcone = "\uE8F5";

        public string ThemeIcone { get => _ThemeIcone; set { _ThemeIcone = value; OnPropertyChanged(nameof(ThemeIcone)); } }
        /// <summary>
        /// Picked from ThemesCourant at construction, so the icon matches whatever theme is already
        /// active.
        /// </summary>
        string _ThemeIcone = ThemesCourant == "Dark" ? "\uE518" : "\uEB37";
        #endregion


        #region commande

        public Command ThemeCMD { get; set; }

        public Command<Object> TapGestureCommand { get; }

        public Command InviterCMD { get; set; }

        /// <summary>
        /// The getter builds a new Command on each read and pushes a Notification page onto the
        /// main page's navigation stack.
        /// </summary>
        public Command NotificationCMD { get => new Command(async () => await AppInstance.MainPage.Navigation.PushAsync(new Views.Notification())); }

        public Command EcrireCMD { get; set; }
        #endregion

        #region boolean
        bool isRefreshing;
        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        /// <summary>
        /// Static, so masking chosen on one instance persists for later instances; the Solde and
        /// CommissionA getters read these flags.
        /// </summary>
        public static bool SoldeIsVisible = true;

        public static bool CommissionIsVisible = true;

        public bool Activer_Pos { get => _Activer_Pos; set { _Activer_Pos = value; OnPropertyChanged(nameof(Activer_Pos)); } }
        /// <summary>
        /// Copied once from Data.userData when the instance is created; later changes to userData
        /// are not picked up.
        /// </summary>
        bool _Activer_Pos = Data.userData.Activer_Pos;

        #endregion
        public bool IsValidated { get; set; }

        public long? Numero_Tel { get; set; }

        public String notification { get; set; }

        public String Notification { get => notification; set { notification = value; OnPropertyChanged(nameof(Notification)); } }

        public string Code_Acces { get; set; }

        public string ID_Appareil => "ddddd";


        public LayoutOptions Position { get => _Position; set { _Position = value; OnPropertyChanged(nameof(Position)); } }
        /// <summary>
        /// End for the dark theme and Start for the light one; ChangerTheme keeps it in step with
        /// ThemeIcone.
        /// </summary>
        LayoutOptions _Position = ThemesCourant == "Dark" ? LayoutOptions.End : LayoutOptions.Start;
        #endregion

        #region

        List<ItemElementM> operations;
        public List<ItemElementM> Operations
        {
            get => operations;
            set
            {
                operations = value;
                OnPropertyChanged(nameof(Operations));
            }
        }

        DataEvtetix _DataEvtetix;
        /// <summary>
        /// Assigning this refreshes both displayed amounts, because the setter copies SSolde into
        /// Solde and STotal_Commission into CommissionA; a null value throws on value.SSolde after
        /// the notification is raised.
        /// </summary>
        public DataEvtetix Local_DataEvtetix
        {
            get => _DataEvtetix;
            set
            {
                _DataEvtetix = value;
                OnPropertyChanged(nameof(Local_DataEvtetix));
                Solde = value.SSolde;
                CommissionA = value.STotal_Commission;
            }
        }

        string _Nom;
        public string Nom
        {
            get => _Nom;
            set
            {
                _Nom = value;
                OnPropertyChanged(nameof(Nom));
            }
        }

        string _Solde;
        public string Solde
        {
            get
            {
                // The stored _Solde is left untouched while masked, so the real value returns as
                // soon as the flag is set back and PropertyChanged is raised for Solde.
                if (SoldeIsVisible == false)
                {
                    return "******";
                }
                return _Solde;
            }
            set
            {
                _Solde = value;
                OnPropertyChanged(nameof(Solde));
            }
        }

        string _CommissionA;
        public string CommissionA
        {
            get
            {
                if (CommissionIsVisible == false)
                {
                    return "******";
                }
                return _CommissionA;
            }
            set
            {
                _CommissionA = value;
                OnPropertyChanged(nameof(CommissionA));
            }
        }

        /// <summary>
        /// Plays the same single-open-item role as in the tap handler below.
        /// </summary>
        ItemElementM TappedItem;
        #endregion


        public HomeVM()
        {
            TapGestureCommand = new Command<Object>(TappedGestureCommandMethod);
            ThemeCMD = new Command(() =>
            {
                ChangerTheme();
            });

            InviterCMD = new Command(() =>
            {
                Inviter();
            });


            EcrireCMD = new Command(async () =>
            {
                await EcrireAsync();
            });

            // Long names are cut to ten characters: "Abcdefghijklmn" (14 characters) becomes
            // "Abcdefghij...".
            if (Data.userData.Nom.Length > 10)
                Nom = $"{Data.userData.Nom.Substring(0, 10)}...";
            else
                Nom = Data.userData.Nom;

            // The sender must be a List<ItemElementM> for the callback to run; its content is
            // ignored and only a reload happens.
            MessagingCenter.Subscribe<List<ItemElementM>>(this, "Hi", async (sender) =>
           {
               await OnRefreshAsync();
           });
        }

        private void ChangerTheme()
        {
            var mergedDictionaries = Application.Current.Resources.MergedDictionaries;
            if (mergedDictionaries != null)
            {
                // DependencyService resolves the platform's IThemeMode, which is used to set the
                // status bar color for each theme.
                IThemeMode SystemBar = DependencyService.Get<IThemeMode>();

                // Each switch replaces the theme dictionary in MergedDictionaries. Position moves
                // the toggle knob to match the theme.
                mergedDictionaries.Clear();
                // Any value other than "Light" falls through to the light branch.
                if(ThemesCourant== "Light")
                 {
                    ThemeIcone = "\uE518";
                  
                    mergedDictionaries.Add(new DarkTheme());
                     ThemesCourant = "Dark";
                     Position = LayoutOptions.End;
                    SystemBar.SetStatusBarColor(Color.FromHex("#170808")); 
                 }
                else
                {
                    ThemeIcone = "\uEB37";
                    mergedDictionaries.Add(new LightTheme());
                    ThemesCourant = "Light";
                    Position = LayoutOptions.Start;
                    SystemBar.SetStatusBarColor(Color.FromHex("#8E0E00"));
                }
                 
            }       
        }


        /// <summary>
        /// Gérer le clique sur un element
        /// </summary>
        /// <param name="obj"></param>
        void TappedGestureCommandMethod(object obj)
        {
            ItemElementM leObjet = obj as ItemElementM;

            if (TappedItem != null )
            {
                if (TappedItem.IsVisible == true)
                {
                    TappedItem.IsVisible = false;
                }
            }

            if (TappedItem == leObjet)
            {
                TappedItem = null;
                return;
            }

            TappedItem = leObjet;
            if (TappedItem != null) TappedItem.IsVisible = true;
        }

        /// <summary>
        /// Ecrire
        /// </summary>
        async Task EcrireAsync()
        {
            string whatsappUrl = String.Format("whatsapp://send?phone={0}", Data.globalData.Whatsapp);

            // TryOpenAsync returns false when no installed app handles the URI, and only that case
            // shows the warning.
            var appInstalled = await Launcher.TryOpenAsync(new Uri(whatsappUrl));
            if (!appInstalled)
            {
                MessageDialog.Show(MessageDialogType.Warning, "Votre appareil ne supporte pas cette fonctionnalité!");
            }
        }

        /// <summary>
        /// Partager
        /// </summary>
        public async Task ShareUri()
        {
            // The invitation text embeds the user's name and promo code from Data.userData.
            ShareTextRequest request = new ShareTextRequest()
            {
                Uri = "https://play.google.com/store/apps/details?id=com.evtetix.pos",
                Title = "Invitation, " + Data.userData.Nom + " .",
                Text = "Bonjour, " + Data.userData.Nom + " vous invite à utiliser l'application EVTETIX POS. veuillez vous incrire avec son code promo " + Data.userData.Code_Promo,
            };
            await Share.RequestAsync(request);
        }

        void Inviter()
        {
            // The share sheet is opened on the main thread; the call is fire-and-forget, so any
            // exception from it is not observed here.
            Device.BeginInvokeOnMainThread(async () => await ShareUri());
        }


        public async Task OnRefreshAsync()
        {
            try
            {
                // The values are copied from Data.dataEvtetix as it is. Nothing is fetched from the
                // server before the list reload, and any error is swallowed.
                Solde = Data.dataEvtetix.SSolde;
                CommissionA = Data.dataEvtetix.STotal_Commission;
                // The list reloads only after the two amounts are copied; if the load throws, the
                // amounts still show the new values.
                Operations = await Operation.GetEvtetixAsync(0);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Its void signature lets the popup Show methods take it as a callback; since no caller
        /// can await it, errors are caught and dropped here.
        /// </summary>
        public async void LoadDataWithMesssage()
        {
            try
            {

                MessageDialog.Show(MessageDialogType.Success, "Enregistrement effectué avec success.");
                Console.WriteLine("DEBUT TRANSFERT APPEL DE Reconnect");
                // Reconnect runs before the refresh, so the push channel is reopened even if the
                // reload fails.
                PushServeur.Reconnect();

                await OnRefreshAsync();
            }
            catch (Exception)
            {
            }
        }

        public async Task Update_Data()
        {
            try
            {
                HomeVM.UpdateData = true;

                AppPos.Views.Popup.Loader.Show();
                // An empty list is passed, so the update starts with no pending items.
                List<ItemUpdate> LEnAttente = new List<ItemUpdate>();
                // The update is awaited, so the loader stays up for the whole wait without
                // blocking the calling thread.
                await Task.Run(() =>
                {
                    return Operation.Update_Data_Solde_Commission(LEnAttente, false);
                });


                // Local_DataEvtetix is reassigned after the update so bindings read the refreshed
                // Data.dataEvtetix.
                Local_DataEvtetix = Data.dataEvtetix;
                // The loader is hidden on both the success path and the catch path.
                Loader.Hide();
            }
            catch (Exception)
            {
                Loader.Hide();
            }
        }


        /// <summary>
        /// Example: with 3 pending items, each pass runs UpdateEvtetix, reloads, recounts and then
        /// waits 60000 ms, a minute; with 0 pending at the start, PushServeur.Disconect is called
        /// and the loop never runs.
        /// </summary>
        public async Task Update_ViewAsync()
        {
            try
            {
                Operations = await Operation.GetEvtetixAsync(0);
                Local_DataEvtetix = Data.dataEvtetix;
                int nbItemEnAttente = await Operation.NB_Element_En_AttenteAsync(0);
                bool UpdatePasDesactiver = nbItemEnAttente > 0;
                if (!UpdatePasDesactiver)
                {
                    // Disconnect happens only when nothing is pending at entry; the loop ending
                    // later does not disconnect.
                    PushServeur.Disconect();
                }

                while (UpdatePasDesactiver)
                {
                    await Operation.UpdateEvtetix();
                    List<ItemElementM> items = await Operation.GetEvtetixAsync(0);

                    // The reloaded list and balances are applied only when Operation.HasUpdateItem
                    // is true, so an unchanged pass leaves the view alone.
                    if (Operation.HasUpdateItem)
                    {
                        Operations = items;
                        Local_DataEvtetix = Data.dataEvtetix;
                    }

                    nbItemEnAttente = await Operation.NB_Element_En_AttenteAsync(0);
                    UpdatePasDesactiver = nbItemEnAttente > 0;
                    // The delay comes after the recount, so even the last pass waits a full minute
                    // before the loop exits.
                    await Task.Delay(60000);
                }
            }
            catch (Exception)
            {
            }
        }

        public void Dispose()
        {
            // Clears the static flag; the MessagingCenter subscription made in the constructor is
            // left in place.
            UpdateData = false;
        }


        #region Methodes Execution

        /// <summary>
        /// Each of these command properties creates a new Command on every read.
        /// </summary>
        public System.Windows.Input.ICommand Retrait => new Command(NRetrait);

        private void NRetrait()
        {
            NouveauRetrait.Show(LoadDataWithMesssage);
        }

        public System.Windows.Input.ICommand AchatPDV => new Command(NAchatPdv);

        private void NAchatPdv()
        {
            NouveauAchat.Show(LoadDataWithMesssage);
        }

        public System.Windows.Input.ICommand AchatStk => new Command(NAchatStk);

        private void NAchatStk()
        {
            NouveauAchatStk.Show(LoadDataWithMesssage);
        }

        public System.Windows.Input.ICommand Depot => new Command(NDepot);

        private void NDepot()
        {
            NouveauDepot.Show(LoadDataWithMesssage);
        }

        public System.Windows.Input.ICommand Canal => new Command(NCanal);

        private void NCanal()
        {
            NouveauCanalPlus.Show(LoadDataWithMesssage);
        }

        public System.Windows.Input.ICommand Update_Data_Cmd => new Command(NUpdate_Data);

        private void NUpdate_Data()
        {
            // The returned Task is not awaited; Update_Data hides the loader in its own catch.
            Update_Data();
        }

        public System.Windows.Input.ICommand Commission => new Command(NCommission);

        private void NCommission()
        {
            // Zero or a negative total shows the informational message instead of opening the
            // popup.
            if (Data.dataEvtetix.Total_Commission > 0)
            {
                Recuperer_Commission.Show(LoadDataWithMesssage);
            }
            else
            {
                MessageDialog.Show(MessageDialogType.Success, "Vous n'avez pas de commission disponible.");
            }
        }

        public System.Windows.Input.ICommand VisibilitySolde => new Command(NVisibilitySolde);

        public void NVisibilitySolde()
        {

            // The flag is toggled first so SetNVisibilitySolde picks the icon for the new state.
            SoldeIsVisible = !SoldeIsVisible;
            SetNVisibilitySolde();
        }

        public void SetNVisibilitySolde()
        {
            // Reassigning Solde raises PropertyChanged, which makes the binding re-read the getter
            // and apply or lift the mask.
            Solde = Data.dataEvtetix.SSolde;
            if (SoldeIsVisible)
            {

                SoldeVisibilityIcone = "\uE8F4";
            }
            else
            {
                SoldeVisibilityIcone = "\uE8F5";
            }
        }

        public System.Windows.Input.ICommand VisibilityCommission => new Command(NVisibilityCommission);

        public void NVisibilityCommission()
        {

            CommissionIsVisible = !CommissionIsVisible;
            SetNVisibilityCommission();
        }

        public void SetNVisibilityCommission()
        {
            // Same pattern as the balance: the reassignment makes the CommissionA getter re-run
            // with the new mask flag.
            CommissionA = Data.dataEvtetix.STotal_Commission;
            if (CommissionIsVisible)
            {

                CommissionVisibilityIcone = "\uE8F4";
            }
            else
            {
                CommissionVisibilityIcone = "\uE8F5";
            }
        }
        #endregion

    }
}
