/*
 * View model behind a client form used both to sign up a new client and to edit the logged-in
 * client's details. The constructor fills the zone picker from Data.Localite, and GetClientByID
 * copies the cached Data.userData into the bound properties when a client is already known.
 * NouveauCmd and ModifierInfosCmd each check the bound strings in order, stop at the first failure
 * with a warning, then copy the values into the shared clientm object and post it to the API.
 * Phone numbers have their spaces removed, must be nine characters long, and their first three
 * digits are matched against Data.Operateur_Plage_Numero to find an operator. After a successful
 * post, sign-up stores the credentials the server returns and opens Login, while editing rewrites
 * the cached UserData and makes AppShell the root page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive;
using System.Reactive.Linq;
using System.Windows.Input;
using Akavache;
using AppPos.Models;
using AppPos.Service;
using AppPos.Views;
using AppPos.Views.Popup;
using Newtonsoft.Json;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    /// <summary>
    /// Each bound property raises OnPropertyChanged with its own name when set, so the view
    /// refreshes whenever code here assigns it, including inside the commands.
    /// </summary>
    internal class NouveauVM : BaseVM
    {
        #region Contructor
        public NouveauVM()
        {
             
            // clientm is created once per view model and reused as the request body by both
            // commands, so a field set by an earlier post, such as Code_Access or ID_Appareil, is
            // still present in a later one.
            clientm = new Models.ClientM();
            // Loading the zones here means Liste_Zone is ready before the view binds. If
            // Data.Localite is null, the LINQ Select throws and GetListeItem rethrows it, so the
            // constructor itself fails.
            GetListeItem();
        }

        /// <summary>
        /// Starts as false, the bool default, and only Nouveau sets it. Nouveau turns it off while
        /// it runs and turns it back on along every path that leaves it, including validation
        /// failures and the catch block.
        /// </summary>
        private bool newBtnIsEnabled;
        public bool NewBtnIsEnabled 
        {
            get { return newBtnIsEnabled; }
            set
            {
                newBtnIsEnabled = value;
                OnPropertyChanged(nameof(NewBtnIsEnabled));
            }
        }

        public ClientM clientm { get; set; }
        private string _Nom_Prenom { get; set;}
        public string Nom_Prenom
        {
            get { return _Nom_Prenom; }
            set
            {
                _Nom_Prenom = value;
                OnPropertyChanged(nameof(Nom_Prenom));
            }
        }

        private string _Numero_Personnel { get; set; }
        public string Numero_Personnel
        {
            get { return _Numero_Personnel; }
            set
            {
                _Numero_Personnel = value;
                OnPropertyChanged(nameof(Numero_Personnel));
            }
        }

        private string _Numero_Orange_Money { get; set; }
        public string Numero_Orange_Money
        {
            get { return _Numero_Orange_Money; }
            set
            {
                _Numero_Orange_Money = value;
                OnPropertyChanged(nameof(Numero_Orange_Money));
            }
        }

        private string _Numero_Retour_Momo { get; set; }
        public string Numero_Retour_Momo
        {
            get { return _Numero_Retour_Momo; }
            set
            {
                _Numero_Retour_Momo = value;
                OnPropertyChanged(nameof(Numero_Retour_Momo));
            }
        }
        private string _Numero_Retour_Ormo { get; set; }
        public string Numero_Retour_Ormo
        {
            get { return _Numero_Retour_Ormo; }
            set
            {
                _Numero_Retour_Ormo = value;
                OnPropertyChanged(nameof(Numero_Retour_Ormo));
            }
        }
        public bool IsValidated { get; set; }

        /// <summary>
        /// These three do not raise change notifications, so values assigned from code will not
        /// appear in the view. Only Nouveau reads the access codes.
        /// </summary>
        public string Code_Promo { get; set; }
        public string Code_Access { get; set; }
        public string Code_Access_Confirmer { get; set; }

        /// <summary>
        /// Holds zone labels only. Both commands recover the zone ID by looking the chosen label up
        /// again in Data.Localite, so two zones with the same label cannot be told apart.
        /// </summary>
        private  List<string> liste_zone;
        public  List<string> Liste_Zone
        {
            get { return liste_zone; }
            set
            {
                liste_zone = value;
                OnPropertyChanged(nameof(Liste_Zone));
            }
        }

        private string _LibelleZone { get; set; }
        public string LibelleZone
        {
            get { return _LibelleZone; }
            set
            {
                _LibelleZone = value;
                OnPropertyChanged(nameof(LibelleZone));
            }
        }


        private  List<string> Listeclient_Type;

        public List<string> ListeClient_Type
        {
            get { return Listeclient_Type; }
            set
            {
                Listeclient_Type = value;
                OnPropertyChanged(nameof(ListeClient_Type));
            }
        }

        private string _LibelleClient_Type { get; set; }
        public string LibelleClient_Type
        {
            get { return _LibelleClient_Type; }
            set
            {
                _LibelleClient_Type = value;
                OnPropertyChanged(nameof(LibelleClient_Type));
            }
        }

        #endregion

        private void GetListeItem()
        {
            try
            {
               Liste_Zone = Data.Localite.Select(c => c.Libelle).ToList();
                    
                
            }
            catch (Exception)
            {

                throw;
            }
        }
        /// <summary>
        /// Runs synchronously despite async, since it contains no await. When
        /// Data.userData.ID_Client is 0 it does nothing and the form stays empty.
        /// </summary>
        public async void GetClientByID()
        {
            if (Data.userData.ID_Client != 0)
            {
                try
                {
                    int ID_Zone = Data.userData.ID_Zone;

                    Nom_Prenom = Data.userData.Nom;
                    // The stored personal number becomes a plain digit string here, with no
                    // spaces.
                    Numero_Personnel = Data.userData.Numero_Personnel.ToString();
                    Numero_Orange_Money = Data.userData.Numero_Orange_Money;
                    Numero_Retour_Ormo = Data.userData.Numero_Retour_Ormo;
                    Numero_Retour_Momo = Data.userData.Numero_Retour_Momo;
                    // If no locality has this ID, FirstOrDefault yields null and no zone is
                    // selected. The first validation in either command then fails.
                    LibelleZone = Data.Localite.Where(c => c.id == ID_Zone).Select(c => c.Libelle).FirstOrDefault() ;

                }
                catch (Exception)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Impossible de charger vos informations personnels.");
                }
            }
            
        }
        #region Commands

        /// <summary>
        /// The expression body builds a new Command each time the property is read. The command has
        /// no CanExecute, so NewBtnIsEnabled is what keeps the button from being pressed again
        /// while a sign-up is running.
        /// </summary>
        public ICommand NouveauCmd => new Command(Nouveau);

        private async void Nouveau()
        {
            
            try
            {
                NewBtnIsEnabled = false;

                // Awaited before any validation, so the permission request runs on every press,
                // even when the form is then rejected.
                await GeoPosition.RequewtPermission();
                #region validate
                // IsNullOrWhiteSpace already covers the empty case, so each check rejects null, ""
                // and all-space input alike. The checks run in the order shown and only the first
                // failure is reported.
                if (string.IsNullOrEmpty(LibelleZone) || string.IsNullOrWhiteSpace(LibelleZone))
                {
                    NewBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer une zone de travail!");
                    return;
                }
                if (string.IsNullOrEmpty(Nom_Prenom) || string.IsNullOrWhiteSpace(Nom_Prenom))
                {
                    NewBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le champ Nom et Prenom!");
                    return;
                }
                if (string.IsNullOrWhiteSpace(Numero_Personnel) || string.IsNullOrEmpty(Numero_Personnel))
                {
                    NewBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le champ Numéro Personnel!");
                    return;
                }

                // Spaces are removed before counting, so "699 12 34 56" becomes "699123456",
                // length 9, and passes. Other separators such as dashes are counted and change the
                // length.
                if (Numero_Personnel.Replace(" ", "").Length != 9)
                {
                    NewBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Le Numéro Personnel doit être de 9 chiffres!");
                    return;
                }
                if (string.IsNullOrEmpty(Code_Access) || string.IsNullOrWhiteSpace(Code_Access))
                {
                    NewBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le code d'acces.");
                    return;
                }
                if (string.IsNullOrEmpty(Code_Access_Confirmer) || string.IsNullOrWhiteSpace(Code_Access_Confirmer))
                {
                    NewBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez confirmer le Code d'acces .");
                    return;
                }
                // Ordinal, case-sensitive comparison of the two typed codes.
                if (!Code_Access.Equals(Code_Access_Confirmer))
                {
                    NewBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Le code d'acces et la confirmation sont differents.");
                    return;
                }
                var numero = Numero_Personnel.Replace(" ", "");
                // The first three characters must be digits, or int.Parse throws a FormatException
                // that lands in the catch block and shows the generic creation failure instead of
                // a field message. For "699123456" the prefix is 699.
                int telPersonnel = int.Parse(numero.Substring(0, 3));
                // Only a range whose Debut equals the prefix exactly counts. With no match,
                // FirstOrDefault gives 0, the same as an operator ID of 0, and either way the
                // number is rejected.
                if (Data.Operateur_Plage_Numero.Where(c => c.Debut == telPersonnel).Select(c => c.ID_Operateur).FirstOrDefault() == 0)
                {
                    NewBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Le numéro n'est pas reconu!");
                    return;
                }
                

                // The position sent is the formatted string "0;0" whatever the permission request
                // returned.
                clientm.GeoPosition= string.Format("{0};{1}", 0, 0);
                // The loader is shown only after validation has passed, so the early returns above
                // never need to hide it.
                Loader.Show();
                var ID_Appareil = DependencyService.Get<IIPAddressManager>().GetDeviceID();

                // Finds the ID for the selected label. If the label has no match, the default
                // value is sent.
                clientm.ID_Zone = Data.Localite.Where(c => c.Libelle == LibelleZone).Select(c => c.id).FirstOrDefault();
                clientm.Nom_Prenom =Nom_Prenom.ToUpper();
                // The number has already passed the length and prefix checks, but a non-digit
                // after the third character still makes long.Parse throw into the catch block.
                clientm.Numero_Personnel =long.Parse( Numero_Personnel.Replace(" ", ""));
                clientm.Code_Promo = Code_Promo;
                clientm.Code_Access = Code_Access;
                clientm.ID_Appareil = ID_Appareil;
                #endregion
                // Post returns the HTTP response itself, and only its status code is branched on
                // below. Each branch re-enables the button and hides the loader itself, because
                // there is no finally block.
                var response = await ApiCaller.Post<ClientM>(ApiRoutes.Client, clientm);
                if (response.IsSuccessStatusCode)
                {
                    NewBtnIsEnabled = true;
                    // The success body is read as a Message_RetourM. Its Message is shown to the
                    // user and saved below as the stored password.
                    var data = JsonConvert.DeserializeObject<Message_RetourM>(await response.Content.ReadAsStringAsync());
                    Data.Display_Message = true;
                    Data.Message = string.Format("Votre Code d'access et code promo est : {0}", data.Message);
                    // Login is saved as typed, spaces included, and the remember flag is set, so
                    // both are in place before the Login page is pushed.
                    Preferences.Set("Login", Numero_Personnel);
                    await SecureStorage.SetAsync("MotDePasse",data.Message);
                    Preferences.Set("SeSouvenirDeMois", true);
                    await AppInstance.MainPage.Navigation.PushAsync(new Login());
                    Loader.Hide();
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    NewBtnIsEnabled = true;
                    Loader.Hide();
                    MessageDialog.Show(MessageDialogType.Warning, "Erreur interne");
                }
                else if (response.StatusCode == HttpStatusCode.BadGateway)
                {
                    NewBtnIsEnabled = true;

                    Loader.Hide();

                    MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    NewBtnIsEnabled = true;

                    Loader.Hide();

                    // A BadRequest body is read as a Message_RetourM. If it does not deserialize,
                    // the exception falls to the catch block.
                    var d = JsonConvert.DeserializeObject<Models.Message_RetourM>(await response.Content.ReadAsStringAsync());

                    MessageDialog.Show(MessageDialogType.Warning, "Echec : " + d.Message);
                }
                else
                {
                    // Any other status ends with no message, only the button re-enabled and the
                    // loader hidden.
                    NewBtnIsEnabled = true;

                    Loader.Hide();

                }
            }
            catch (Exception)
            {
                NewBtnIsEnabled = true;
                Loader.Hide();
                MessageDialog.Show(MessageDialogType.Warning, "Echec Creation. ");
            }
        }

        /// <summary>
        /// Pushes Login on top of the current navigation stack, so the user can return to this form
        /// with back navigation.
        /// </summary>
        public ICommand GotoLoginCommand => new Command(async () =>
        {
            await AppInstance.MainPage.Navigation.PushAsync(new Login());
        });

        /// <summary>
        /// Unlike GotoLoginCommand, this replaces the whole root with a new NavigationPage, which
        /// discards the back stack.
        /// </summary>
        private void Login_Page_Redirection()
        {
            AppInstance.MainPage = new NavigationPage(new Login());
        }

        public ICommand ContratCMD => new Command(async () =>
        {
            await AppInstance.MainPage.Navigation.PushAsync(new Contrat());
        });

        public ICommand ModifierInfosCmd => new Command(ModifierInfos);

        /// <summary>
        /// Unlike Nouveau, this neither touches NewBtnIsEnabled nor checks the access codes. It
        /// does validate the three optional payment numbers, each only when it holds non-blank
        /// text, so leaving one blank is accepted.
        /// </summary>
        private async void ModifierInfos()
        {
            try
            {
                #region validate
                if (string.IsNullOrEmpty(LibelleZone) || string.IsNullOrWhiteSpace(LibelleZone))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer une zone de travail!");
                    return;
                }
                if (string.IsNullOrEmpty(Nom_Prenom) || string.IsNullOrWhiteSpace(Nom_Prenom))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le champ Nom et Prenom!");
                    return;
                }
                if (string.IsNullOrWhiteSpace(Numero_Personnel) || string.IsNullOrEmpty(Numero_Personnel))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le champ Numéro Personnel!");
                    return;
                }

                if (Numero_Personnel.Replace(" ", "").Length != 9)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le Numéro Personnel doit contenir 9 chiffres!");
                    return;
                }
                var numero = Numero_Personnel.Replace(" ", "");
                int telPersonnel = int.Parse(numero.Substring(0, 3));
                if (Data.Operateur_Plage_Numero.Where(c => c.Debut == telPersonnel).Select(c => c.ID_Operateur).FirstOrDefault() == 0)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le numéro n'est pas reconu!");
                    return;
                }

                if (!string.IsNullOrWhiteSpace(Numero_Orange_Money) && !string.IsNullOrEmpty(Numero_Orange_Money))
                {
                    if (Numero_Orange_Money.Replace(" ", "").Length != 9)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Le Numéro orange monet doit avoir 9 chiffres!");
                        return;
                    }
                    // The operator found for this prefix must have ID 2, the operator the warning
                    // names as Orange. An unknown prefix yields 0 and is rejected as well.
                    int telOM = int.Parse(Numero_Orange_Money.Replace(" ", "").Substring(0, 3));
                    if (Data.Operateur_Plage_Numero.Where(c => c.Debut == telOM).Select(c => c.ID_Operateur).FirstOrDefault() != 2)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Le numéro n'est d'orange!");
                        return;
                    }

                }
                if (!string.IsNullOrWhiteSpace(Numero_Retour_Momo) && !string.IsNullOrEmpty(Numero_Retour_Momo))
                {
                    if (Numero_Retour_Momo.Replace(" ", "").Length != 9)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Le Numéro Retour Momo doit avoir 9 chiffres!");
                        return;
                    }
                    // Spaces are removed from both sides before comparing, so "699 123 456" and
                    // "699123456" count as the same number.
                    if (Numero_Retour_Momo.Replace(" ", "").Equals(Numero_Personnel.Replace(" ", "")))
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Votre numéro de retour MOMO et votre numéro personnel sont identiques.");
                        return;
                    }
                    int telMOMO = int.Parse(Numero_Retour_Momo.Replace(" ", "").Substring(0, 3));
                    // A MOMO return number must resolve to operator ID 1, which the warning names
                    // as MTN.
                    if (Data.Operateur_Plage_Numero.Where(c => c.Debut == telMOMO).Select(c => c.ID_Operateur).FirstOrDefault() != 1)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Le Numéro Retour Momo doit être un numéro MTN!");
                        return;
                    }
                }
                if (!string.IsNullOrWhiteSpace(Numero_Retour_Ormo) && !string.IsNullOrEmpty(Numero_Retour_Ormo))
                {
                    if (Numero_Retour_Ormo.Replace(" ", "").Length != 9)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Le numéro de retour Orange Money doit avoir 9 chiffres!");
                        return;
                    }
                    if (Numero_Retour_Ormo.Replace(" ", "").Equals(Numero_Personnel.Replace(" ", "")))
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Votre numéro de retour ORMO et votre numéro personnel sont identiques.");
                        return;
                    }
                    // The null-conditional makes the right side null when no Orange Money number
                    // is set. Equals with null is false, so this check passes in that case.
                    if (Numero_Retour_Ormo.Replace(" ", "").Equals(Numero_Orange_Money?.Replace(" ", "")))
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Votre numéro de retour ORMO et votre numéro Paiement Marchand sont identiques.");
                        return;
                    }
                    int telORM = int.Parse(Numero_Retour_Ormo.Replace(" ", "").Substring(0, 3));
                    if (Data.Operateur_Plage_Numero.Where(c => c.Debut == telORM).Select(c => c.ID_Operateur).FirstOrDefault() != 2)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Le ,uméro de retour Orange Money doit être un numéro Orange!");
                        return;
                    }
                }
                Loader.Show();


                clientm.ID_Zone = Data.Localite.Where(c => c.Libelle == LibelleZone).Select(c => c.id).FirstOrDefault();
                // ID_Client comes from the cached user data and tells the server which record to
                // update.
                clientm.ID_Client = Data.userData.ID_Client;
                clientm.Nom_Prenom = Nom_Prenom.ToUpper();
                // Optional numbers are sent with spaces removed, or null when never set. All-space
                // text skipped validation above and becomes an empty string here.
                clientm.Numero_Orange_Money = Numero_Orange_Money?.Replace(" ", "");
                clientm.Numero_Personnel =long.Parse( Numero_Personnel.Replace(" ", ""));
                clientm.Numero_Retour_Momo = Numero_Retour_Momo?.Replace(" ", "");
                clientm.Numero_Retour_Ormo = Numero_Retour_Ormo?.Replace(" ", "");

                #endregion
                

                var response = await ApiCaller.Post<ClientM>(ApiRoutes.ModifierInfos, clientm);
                if (response.IsSuccessStatusCode)
                {
                    // The stored UserData is read from the Akavache LocalMachine cache, patched
                    // with the values just sent and written back before Data.InitUserDataAsync is
                    // awaited, so that call runs only after the new values are stored.
                    var data = await Akavache.BlobCache.LocalMachine.GetObject<UserData>(nameof(UserData));
                    data.Nom = clientm.Nom_Prenom;
                    // Unlike sign-up, this saves the login preference with spaces removed.
                    Preferences.Set("Login", Numero_Personnel.Replace(" ", ""));
                    data.Numero_Personnel = clientm.Numero_Personnel;
                    data.Numero_Retour_Momo = clientm.Numero_Retour_Momo;
                    data.Numero_Retour_Ormo = clientm.Numero_Retour_Ormo;
                    data.Numero_Orange_Money = clientm.Numero_Orange_Money;
                    data.ID_Zone = clientm.ID_Zone;
                    await BlobCache.LocalMachine.InsertObject(nameof(UserData), data);
                    await Data.InitUserDataAsync();
                    Loader.Hide();
                    // Redirect_HomeAsync is passed as the callback of the success dialog, so the
                    // page changes through that dialog.
                    MessageDialog.Show(MessageDialogType.Success, "Modification éffectué avec succes.", Redirect_HomeAsync);
                }
                else if (response.StatusCode == HttpStatusCode.InternalServerError)
                {
                    Loader.Hide();
                    
                    MessageDialog.Show(MessageDialogType.Warning, "Erreur interne.");
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    
                    Loader.Hide();

                    // An Unauthorized body is read as a Message_RetourM and its message is shown
                    // after "Echec : ". A body that does not deserialize falls to the catch block.
                    var d = JsonConvert.DeserializeObject<Models.Message_RetourM>(await response.Content.ReadAsStringAsync());

                    MessageDialog.Show(MessageDialogType.Warning, "Echec : " + d.Message);
                }
                else if (response.StatusCode == HttpStatusCode.BadGateway)
                {
                    Loader.Hide();

                    MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                }
                else
                {
                    Loader.Hide();

                    MessageDialog.Show(MessageDialogType.Warning, "Erreur.");
                }
            }
            catch (Exception)
            {
                // Failures from number parsing, the request, deserialization and the cache all end
                // here and are reported as an internal error.
                Loader.Hide();

                MessageDialog.Show(MessageDialogType.Warning, "Erreur interne.");
            }
        }
        #endregion

        /// <summary>
        /// Sets AppShell as the new root page on the main thread, which drops the navigation stack
        /// that led to this form. BeginInvokeOnMainThread only queues the work, so the try block
        /// covers the queuing and not the page construction.
        /// </summary>
        public async void Redirect_HomeAsync()
        {
            try
            {
                MainThread.BeginInvokeOnMainThread(async () =>
                {
                    AppInstance.MainPage = new AppShell();

                });
            }
            catch (Exception)
            {
            }
        }


    
    }
}
