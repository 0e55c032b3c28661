/*
 * Provides shared helpers for a Xamarin.Forms point-of-sale app and the view model of its deposit
 * screen. Extension methods format numbers with a space as thousands separator. Static classes
 * pick a reachable API base URL, request location and contact permissions, and send the device
 * position to the server. DepotVM loads the type-4 operations and their commissions, then polls
 * every three seconds while items are still pending, until it is disposed. Several pieces keep
 * their state in static fields, so every caller and every view model instance shares that state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows.Input;

using Akavache;

using AppPos.Models;
using AppPos.Service;
using AppPos.Views;
using AppPos.Views.Popup;

using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    /// <summary>
    /// Each overload formats with the "N" format and three decimals, then drops the decimal part
    /// when it is exactly ",000", so whole numbers show no decimals and fractional ones keep three
    /// digits.
    /// </summary>
    public static class SeparateurMillier
    {
        /// <summary>
        /// One writable fr-FR format object is shared by every overload, so each call sets both the
        /// group separator and the decimal digits again before it formats.
        /// </summary>
        static NumberFormatInfo separateur = new CultureInfo("fr-FR", false).NumberFormat;

        /// <summary>
        /// A null value returns "0" without using the shared format, so it never gets grouping or
        /// decimals.
        /// </summary>
        public static string Separateur(this int? Param)
        {
            if (Param == null)
            {
                return 0.ToString();
            }
            else
            {                
                int valeur = Param ?? 0;
                separateur.NumberGroupSeparator = " ";
                separateur.NumberDecimalDigits = 3;
                var s = valeur.ToString("N", separateur);
                // For example, 1234567 formats as "1 234 567,000"; the part after the comma is
                // "000", so "1 234 567" is returned.
                return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
            }
        }

        public static string Separateur(this int Param)
        {
            separateur.NumberGroupSeparator = " ";
            separateur.NumberDecimalDigits = 3;
            var s = Param.ToString("N", separateur);
            return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
        }

        /// <summary>
        /// The given group separator stays in the shared format after this call, until an overload
        /// without a separator sets it back to a space.
        /// </summary>
        public static string Separateur(this int Param, string Separateur)
        {
            separateur.NumberGroupSeparator = Separateur;
            separateur.NumberDecimalDigits = 3;
            var s = Param.ToString("N", separateur);
            return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
        }

        public static string Separateur(this float? Param)
        {
            if (Param == null)
            {
                return 0.ToString();
            }
            else
            {
                float valeur = Param ?? 0;
                separateur.NumberGroupSeparator = " ";
                separateur.NumberDecimalDigits = 3;
                var s = valeur.ToString("N", separateur);
                return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
            }
        }

        public static string Separateur(this float Param)
        {
            separateur.NumberGroupSeparator = " ";
            separateur.NumberDecimalDigits = 3;
            var s = Param.ToString("N", separateur);
            return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
        }

        public static string Separateur(this float Param, string Separateur)
        {
            separateur.NumberGroupSeparator = Separateur;
            separateur.NumberDecimalDigits = 3;
            var s = Param.ToString("N", separateur);
            return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
        }

        public static string Separateur(this long? Param)
        {
            if (Param == null)
            {
                return 0.ToString();
            }
            else
            {
                long valeur = Param ?? 0;
                separateur.NumberGroupSeparator = " ";
                separateur.NumberDecimalDigits = 3;
                var s = valeur.ToString("N", separateur);
                return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
            }
        }
        public static string Separateur(this long Param)
        {
            separateur.NumberGroupSeparator = " ";
            separateur.NumberDecimalDigits = 3;
            var s = Param.ToString("N", separateur);
            return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
        }

        public static string Separateur(this long Param, string Separateur)
        {
            separateur.NumberGroupSeparator = Separateur;
            separateur.NumberDecimalDigits = 3;
            var s = Param.ToString("N", separateur);
            return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
        }

        /// <summary>
        /// A fractional value keeps its decimals: 1234.5 formats as "1 234,500", and since "500" is
        /// not "000" the whole string is returned.
        /// </summary>
        public static string Separateur(this double? Param)
        {
            if (Param == null)
            {
                return 0.ToString();
            }
            else
            {
                double valeur = Param ?? 0;
                separateur.NumberGroupSeparator = " ";
                separateur.NumberDecimalDigits = 3;
                var s = valeur.ToString("N", separateur);
                return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
            }
        }

        public static string Separateur(this double Param)
        {
            separateur.NumberGroupSeparator = " ";
            separateur.NumberDecimalDigits = 3;
            var s = Param.ToString("N", separateur);
            return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
        }

        public static string Separateur(this double Param, string Separateur)
        {
            separateur.NumberGroupSeparator = Separateur;
            separateur.NumberDecimalDigits = 3;
            var s = Param.ToString("N", separateur);
            return s.Split(',')[1] == "000" ? s.Split(',')[0] : s;
        }

    }

    public class InfosTemp
    {
        public int ID_Client { get; set; }
        public string Nom { get; set; }
    }

    /// <summary>
    /// Holds the connectivity checks and the choice of API base URL; the result of the server test
    /// is kept in the static Disponible flag.
    /// </summary>
    public static class Utility
    {
        /// <summary>
        /// False until Set_Up_Url finds a server that answers its test request, and set back to
        /// false on any failure there.
        /// </summary>
        public static bool Disponible = false;
        /// <summary>
        /// A WiFi profile counts as available even when the reported network access is not
        /// Internet; any exception from the connectivity query gives false.
        /// </summary>
        public static bool Connexion_Disponible
        {
            get
            {
                try
                {
                    var current = Connectivity.NetworkAccess;

                    var profiles = Connectivity.ConnectionProfiles;

                    if (current == NetworkAccess.Internet || profiles.Contains(ConnectionProfile.WiFi))
                    {
                        return true;
                    }
                    else
                    {
                        return false;
                    }
                }
                catch (Exception)
                {
                    return false;
                }
            }
        }
        /// <summary>
        /// Tries the primary URL first and the backup URL only if the primary fails. It reports the
        /// outcome through Disponible instead of a return value.
        /// </summary>
        public static async Task Set_Up_Url()
        {
            try
            {
                var current = Connectivity.NetworkAccess;

                var profiles = Connectivity.ConnectionProfiles;

                if (current == NetworkAccess.Internet || profiles.Contains(ConnectionProfile.WiFi))
                {
                    try
                    {
                        // The URL is read from preferences on each call, with a built-in default
                        // when the key is absent, and it is written to ApiRoutes.BaseUrl before
                        // the test call so that ApiCaller targets it.
                        AppPos.Service.ApiRoutes.BaseUrl = Preferences.Get("Utility.Url_Principale", "https://pos.example/");
                        var response = await AppPos.Service.ApiCaller.Get(AppPos.Service.ApiRoutes.TestConnextion);
                        Disponible = response.IsSuccessStatusCode;
                    }
                    catch (Exception)
                    {
                        Disponible = false;
                    }

                    // Both a non-success status and an exception from the primary test lead to
                    // this backup attempt.
                    if (Disponible == false)
                    {
                        try
                        {
                            // If the backup also fails, BaseUrl is still left pointing at the
                            // backup address and Disponible is false.
                            AppPos.Service.ApiRoutes.BaseUrl = Preferences.Get("Utility.Url_Secours", "https://pos-backup.example/");
                            var response = await AppPos.Service.ApiCaller.Get(AppPos.Service.ApiRoutes.TestConnextion);
                            Disponible = response.IsSuccessStatusCode;
                        }
                        catch (Exception)
                        {
                            Disponible = false;
                        }
                    }
                }
                else
                {
                    Disponible = false;
                }
            }
            catch (Exception)
            {
                Disponible = false;
            }
        }
    }

    /// <summary>
    /// Statut tracks the location flow: 1 means a position was read, 2 means the server accepted
    /// it, and -1 means a failure; it keeps its old value when permission is refused.
    /// </summary>
    public static class GeoPosition
    {
        public static int Statut { get; set; }
        public static bool AccepLocation { get; set; }
        public static bool AccepContact { get; set; }
        public static int NBRequestAccepLocation { get; set; }
        public static double? Latitude { get; set; }
        public static double? Longitude { get; set; }

        /// <summary>
        /// Asks for the when-in-use location permission if needed, reads one position, and on
        /// success passes it straight to ArchiverPositionAsync.
        /// </summary>
        public static async Task GetCurrentLocation()
        {
            try
            {
                var status = await CheckAndRequestPermisionAsync(new Permissions.LocationWhenInUse());
                // Without permission, the method returns with the previous coordinates and Statut
                // left unchanged.
                if (status != PermissionStatus.Granted)
                {
                    return;
                }

                // Medium accuracy with a timeout of up to 100 seconds, so this await can take a
                // long time.
                Location location = await Geolocation.GetLocationAsync(new GeolocationRequest(GeolocationAccuracy.Medium, TimeSpan.FromSeconds(100)));

                if (location != null)
                {
                    Latitude = location.Latitude;
                    Longitude = location.Longitude;
                    Statut = 1;

                    await ArchiverPositionAsync();
                }
                else
                {
                    // A null location is recorded as coordinates 0,0 with Statut -1, which keeps
                    // ArchiverPositionAsync from sending it.
                    Latitude = 0;
                    Longitude = 0;
                    Statut = -1;
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
                Statut = -1;
            }
            catch (FeatureNotEnabledException)
            {
                // Handle not enabled on device exception
                Statut = -1;
            }
            catch (PermissionException)
            {
                // Handle permission exception
                Statut = -1;
            }
            catch (Exception)
            {
                // Unable to get location
                Statut = -1;
            }
        }

        /// <summary>
        /// Shows the explanation dialog only while AccepLocation is false. That flag lives only in
        /// memory, so it is false again each time the app starts.
        /// </summary>
        public static async Task RequewtPermission()
        {
            try
            {
                if (!AccepLocation)
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Nova Localisation", "Cette application collecte des données de localisation pour activer la fonctionnalité liée à la livraison assistée par GPS. ", "Accepter", "Refuser");
                    // DisplayAlert returns the bool for the "Accepter" button, so the text "false"
                    // means the user chose "Refuser".
                    if (answer.ToString().ToLower() == "false")
                    {
                        AccepLocation = false;
                    }
                    else
                    {
                        // The system permission is requested only when it is not already granted,
                        // and AccepLocation follows the final status.
                        var status = await Permissions.CheckStatusAsync<Permissions.LocationWhenInUse>();
                        if (status != PermissionStatus.Granted)
                        {
                            status = await Permissions.RequestAsync<Permissions.LocationWhenInUse>();
                            if (status != PermissionStatus.Granted)
                            {
                                AccepLocation = false;
                            }
                            else
                            {
                                AccepLocation = true;
                            }
                        }
                        else
                        {
                            AccepLocation = true;
                        }
                    }
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
                Statut = -1;
            }
            catch (FeatureNotEnabledException)
            {
                // Handle not enabled on device exception
                Statut = -1;
            }
            catch (PermissionException)
            {
                // Handle permission exception
                Statut = -1;
            }
            catch (Exception)
            {
                Statut = -1;
            }
        }

        /// <summary>
        /// Sends the client ID and coordinates only when Statut is 1, so a position is posted once,
        /// after a successful read.
        /// </summary>
        public static async Task ArchiverPositionAsync()
        {
            try
            {
                if (Statut == 1)
                {
                    var post = new { idclient = Data.userData.ID_Client, longitude = Longitude, latitude = Latitude };
                    var response = await AppPos.Service.ApiCaller.Post(AppPos.Service.ApiRoutes.PostGeoLocalisation, post);
                    if (response.IsSuccessStatusCode)
                    {
                        // Statut 2 marks the position as sent; a later call does nothing until
                        // GetCurrentLocation reads a new position.
                        Statut = 2;
                        return;
                    }
                    else
                    {
                        switch (response.StatusCode)
                        {
                            case System.Net.HttpStatusCode.OK:
                                break;
                            case System.Net.HttpStatusCode.InternalServerError:
                                break;
                            default:
                                break;
                        }
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Checks the given permission and requests it only when it is not granted yet; the status
        /// after the request is returned as is.
        /// </summary>
        public static async Task<PermissionStatus> CheckAndRequestPermisionAsync<T>(T permission)
            where T : Permissions.BasePermission
        {
            try
            {
                var status = await permission.CheckStatusAsync();
                if (status != PermissionStatus.Granted)
                {
                    status = await permission.RequestAsync();
                }
                return status;
            }
            catch (Exception)
            {
                // Any exception during the check or the request is reported as Denied, so callers
                // treat it like a refusal.
                return PermissionStatus.Denied;
            }
        }

    }

    /// <summary>
    /// Keeps the user's contact consent in the Akavache local cache under the key "AccepContact",
    /// so the answer survives restarts.
    /// </summary>
    public static class ContactApp
    {
        public static int Statut { get; set; }

        public static async Task RequewtPermission()
        {
            try
            {
                bool accepContact;
                try
                {
                    accepContact = await BlobCache.LocalMachine.GetObject<bool>("AccepContact");
                }
                catch (Exception)
                {
                    // Reading a key that was never stored throws in Akavache; that case, like any
                    // other read failure, counts as no consent.
                    accepContact = false;
                }
                // The dialog shows again on every call until consent is stored as true, because
                // refusal and denial both store false.
                if (accepContact == false)
                {
                    var answer = await Application.Current.MainPage.DisplayAlert("Nova Contact", "Cette application a besoin d'accéder à vos contacts. Cette fonctionnalité vous permet de sélectionner un numéro dans votre répertoire téléphonique.", "Accepter", "Refuser");
                    if (answer.ToString().ToLower() == "false")
                    {
                        await BlobCache.LocalMachine.InsertObject("AccepContact", false);
                    }
                    else
                    {
                        var status = await Permissions.CheckStatusAsync<Permissions.ContactsRead>();
                        if (status != PermissionStatus.Granted)
                        {
                            status = await Permissions.RequestAsync<Permissions.ContactsRead>();
                            if (status != PermissionStatus.Granted)
                            {
                                await BlobCache.LocalMachine.InsertObject("AccepContact", false);
                            }
                            else
                            {
                                await BlobCache.LocalMachine.InsertObject("AccepContact", true);
                            }
                        }
                        else
                        {
                            await BlobCache.LocalMachine.InsertObject("AccepContact", true);
                        }
                    }
                }
            }
            catch (FeatureNotSupportedException)
            {
                // Handle not supported on device exception
                Statut = -1;
            }
            catch (FeatureNotEnabledException)
            {
                // Handle not enabled on device exception
                Statut = -1;
            }
            catch (PermissionException)
            {
                // Handle permission exception
                Statut = -1;
            }
            catch (Exception)
            {
                Statut = -1;
            }
        }
    }

    /// <summary>
    /// View model for the deposit list. It shows the operations and commissions with ID 4, keeps
    /// the payment modes and the balance text, and expands one list item at a time.
    /// </summary>
    class DepotVM : BaseVM, IDisposable
    {
        /// <summary>
        /// Static, so it is shared by every DepotVM: any instance can start polling, and disposing
        /// any instance stops every running Update_ViewAsync loop.
        /// </summary>
        public static bool UpdateData = false;
        ItemElementM TappedItem;

        int nBItem;
        public List<ItemElementM> operations;
        List<ModePaiement> liste_mode;
        IList<DataCommissionEvtetix> liste_Commission;
        string Solde;
        /// <summary>
        /// The balance text is copied once from Data.dataEvtetix here; it is not refreshed when
        /// that data changes later.
        /// </summary>
        public DepotVM()
        {
            GetMode();
            TapGestureCommand = new Command<object>(TappedGestureCommandMethod);
            Solde = Data.dataEvtetix.SSolde;
        }

        /// <summary>
        /// Works like an accordion. The previously expanded item is hidden, the tapped item is
        /// shown, and tapping the same item again collapses it. For example, tap A, then B, then B
        /// again: A opens, B replaces it, then nothing is open.
        /// </summary>
        void TappedGestureCommandMethod(object obj)
        {
            var item = obj as ItemElementM;
            if(TappedItem!=null && TappedItem.IsVisible)
            {
                TappedItem.IsVisible = false;
            }

            // Tapping the same item again clears the selection, so the next tap on it opens it
            // again.
            if (TappedItem == item)
            {
                TappedItem = null;
            }
            else
            {
                TappedItem = item;
                if (TappedItem != null) TappedItem.IsVisible = true;
            }
        }
        public Command<object> TapGestureCommand { get; }


        /// <summary>
        /// Only enables polling and reloads the commissions from the data in memory; it does not
        /// refetch operations or start Update_ViewAsync.
        /// </summary>
        public async Task OnRefreshAsync()
        {
            try
            {
                UpdateData = true;
                // ID 4 is the operation type that this screen filters on in every query.
                Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 4).ToList();
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Passed to NouveauDepot.Show as the callback run after a deposit is saved; it confirms to
        /// the user and then starts polling.
        /// </summary>
        public async void LoadDataWithMesssage()
        {
            try
            {
                MessageDialog.Show(MessageDialogType.Success, "Enregistrement effectué avec success.");
                UpdateData = true;
                // The polling loop runs on a thread-pool thread and is not awaited, so this method
                // returns as soon as the message is shown.
                _ = Task.Run(Update_ViewAsync);

            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Loads the deposits once, then repeats every three seconds while items are still pending
        /// and UpdateData stays true. It replaces the bound lists only when Operation reports that
        /// an item changed.
        /// </summary>
        async Task Update_ViewAsync()
        {
            try
            {
                Operations = await Operation.GetEvtetixAsync(4);
                Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 4).ToList();
                // The pending count decides whether polling starts at all; with zero pending items
                // the method ends after the first load.
                var Element_En_Attente = await Operation.NB_Element_En_AttenteAsync(4);
                bool Verifier = Element_En_Attente > 0;
                // Dispose clears UpdateData, so the loop stops within one three-second cycle even
                // if items are still pending.
                while (Verifier && UpdateData)
                {
                    var eltE = await Operation.GetEvtetixAsync(4);
                    if (Operation.HasUpdateItem)
                    {
                        // The old lists are emptied before new instances are assigned. Anything
                        // still holding the previous references sees them empty.
                        // The bound lists are replaced on the UI thread; this loop runs on a pool thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Operations.Clear();
                            Liste_Commission.Clear();
                            Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 4).ToList();
                            Operations = eltE;
                        });
                    }
                    // The count is read again after each fetch, so the loop ends once the server
                    // has no pending deposits left.
                    Element_En_Attente = await Operation.NB_Element_En_AttenteAsync(4);
                    Verifier = Element_En_Attente > 0;
                    await Task.Delay(3000);
                }
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Only stops polling; there are no other resources to release, and the shared flag affects
        /// all instances.
        /// </summary>
        public void Dispose()
        {
            UpdateData = false;
        }

        /// <summary>
        /// Each read of this property builds a new Command that opens the new-deposit popup.
        /// </summary>
        public ICommand NouveauCMD
        {
            get
            {
                return new Command(() => { Nouveau(); });
            }
        }

        void Nouveau()
        {
            // LoadDataWithMesssage is handed over so the popup can refresh this list after a save.
            NouveauDepot.Show(LoadDataWithMesssage);
        }

        /// <summary>
        /// Copies the payment modes into a new list, so later changes to that list do not change
        /// Data.ModePaiement; NBItem starts at 1.
        /// </summary>
        void GetMode()
        {
            Liste_Mode = Data.ModePaiement.Select(c => c).ToList();
            NBItem = 1;
        }
        public int NBItem
        {
            get { return nBItem; }
            set
            {
                nBItem = value; OnPropertyChanged("NBItem");
            }
        }
        /// <summary>
        /// Each setter raises PropertyChanged with the property name as a string, so renaming a
        /// property also needs that string changed for bindings to update.
        /// </summary>
        public List<ItemElementM> Operations
        {
            get { return operations; }
            set
            {
                operations = value; OnPropertyChanged("Operations");
            }
        }
        public List<ModePaiement> Liste_Mode
        {
            get { return liste_mode; }
            set
            {
                liste_mode = value; OnPropertyChanged("Liste_Mode");
            }
        }
        public IList<DataCommissionEvtetix> Liste_Commission
        {
            get { return liste_Commission; }
            set
            {
                liste_Commission = value; OnPropertyChanged("Liste_Commission");
            }
        }

        public string SSolde
        {
            get { return Solde; }
            set
            {
                Solde = value; OnPropertyChanged("SSolde");
            }
        }

        /// <summary>
        /// Red for a negative balance, black otherwise. It is computed on each read, and nothing in
        /// this class raises a change notification for it.
        /// </summary>
        public Color Courleur_Solde => Data.dataEvtetix.Solde < 0 ? Color.Red : Color.Black;

    }
}
