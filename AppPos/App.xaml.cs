/*
 * Chooses the app's first page at start-up and sends the user back to login after a long absence.
 * OnStart stores a device id if none exists, runs Utility.Set_Up_Url and reads Utility.Disponible,
 * then loads global data, user data and app data and checks online status. From those results it
 * shows the shell, the login page or the no-connection page. OnSleep and OnResume share the static
 * Delais timestamp to measure time spent in the background. InPutItem and OutEvtetixItem only
 * carry data and have no logic here.
 */
using AppPos.ViewsModels;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppPos
{
    public partial class App : Application
    {
        public static CancellationTokenSource JetonData;
        /// <summary>
        /// Holds the time of the last sleep or resume, and starts as the time the class was loaded.
        /// </summary>
        public static DateTime Delais = DateTime.Now;

        public App()
        {
            InitializeComponent();
            try
            {
                // Any exception from setting the cache name is swallowed, so construction still
                // goes on to OnStart.
                Akavache.BlobCache.ApplicationName = "EVTETIX_App_Mobile_PDV";
            }
            catch (Exception) { }
        }

        protected async override void OnStart()
        {
            try
            {
                var GuidString = Preferences.Get("ID_Appareil", string.Empty);
                // A new id is created when the key is missing, empty or whitespace only; otherwise
                // the stored id is kept across launches.
                if (!Preferences.ContainsKey("ID_Appareil") || string.IsNullOrEmpty(GuidString) || string.IsNullOrWhiteSpace(GuidString))
                {
                    GuidString = Guid.NewGuid().ToString();
                    Preferences.Set("ID_Appareil", GuidString);
                }

                //Create Task and Wait
                // Set_Up_Url must finish before Utility.Disponible is read below; WaitAll blocks
                // the UI thread until it does.
                Task.WaitAll(Task.Run(() => ViewsModels.Utility.Set_Up_Url()));

                if (Utility.Disponible == false)
                {
                    MainPage = new NavigationPage(new Views.Pas_De_Connexion());
                }
                else
                {
                    var resultatInitGlobal = false;
                    //Create Task and Wait
                    Task.WaitAll(Task.Run(async () => resultatInitGlobal = await Data.InitGlobalDataAsync()));
                    if (resultatInitGlobal)
                    {
                        var resultatInitUserData = false;
                        var resultatInitEvtetixDataA = false;                    
                        var resultatIsOnline = false;
                        //Create Task and Wait
                        // Each load is awaited before the next starts, so these steps run one
                        // after another in this order.
                        Task.WaitAll(Task.Run(async () => resultatInitUserData = await Data.InitUserDataAsync()));

                        Task.WaitAll(Task.Run(async () => resultatInitEvtetixDataA = await Data.InitEvtetixDataAsync()));

                        Task.WaitAll(Task.Run(async () => resultatIsOnline = await Models.Operation.IsOnlineAsync()));

                        // All three results must be true to reach the shell; a single false sends
                        // the user to login. The push connection is opened before the shell is
                        // shown.
                        if (resultatInitUserData && resultatInitEvtetixDataA && resultatIsOnline)
                        {
                            Service.PushServeur.Connect();
                            MainPage = new Views.AppShell();
                        }
                        else
                            MainPage = new NavigationPage(new Views.Login());
                    }
                    else
                    {
                        // When global data fails to load, LoadData runs to completion before the
                        // login page replaces the start screen.
                        Task.WaitAll(Task.Run(async () => await Service.Tools.LoadData()));
                        MainPage = new NavigationPage(new Views.Login());
                    }
                }
            }
            catch (Exception)
            {
                // A failed start shows the no-connection page rather than a blank screen.
                MainPage = new NavigationPage(new Views.Pas_De_Connexion());
            }
        }
        #region InEvtetix    
        public class InPutItem
        {
            public string Version { get; set; }
            public bool LoadData { get; set; }
            public string Android_Id { get; set; }
            public string Country { get; set; }
            public string IP { get; set; }
            public int? ID_Client { get; set; }
        }
        #endregion

        #region OutEvtetix  
        public class OutEvtetixItem
        {
            public List<ViewsModels.Operateur> Produit { get; set; }
            public List<ViewsModels.ListItem> Localite { get; set; }
            public List<ViewsModels.ListItem> Client_Type { get; set; }
            public List<ViewsModels.ModePaiement> ModePaiement { get; set; }
            public List<ViewsModels.ModePaiementCommission> ModePaiementCommission { get; set; }
            public List<ViewsModels.Numero_Operateur> Operateur_Plage_Numero { get; set; }
            public List<Models.Abonnement_CanalM> Abonnement_Canal { get; set; }
            /// <summary>
            /// Initialised at construction, so this field is not null unless it is reassigned.
            /// </summary>
            public ViewsModels.GlobalData GlobalData = new ViewsModels.GlobalData();
        }
        #endregion
        protected override void OnSleep()
        {
            Delais = DateTime.Now;
        }
        protected override void OnResume()
        {
            // Math.Abs makes the order of subtraction irrelevant. Example: sleep at 10:00 and
            // resume at 11:00 the next day gives 25 hours, which is over 24, so the connected flag
            // is cleared and login is shown. A gap of exactly 24 hours does not pass the check.
            if (Math.Abs((Delais - DateTime.Now).TotalHours) > 24)
            {
                Preferences.Set("Evtetix.IsConnected", false);
                MainPage = new NavigationPage(new Views.Login());
            }
            else
            {
                // Restarting the clock here means the 24-hour limit is counted from this resume
                // until the next sleep overwrites it.
                Delais = DateTime.Now;
            }
        }
    }
}
