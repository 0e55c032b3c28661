/*
 * Login screen view model: it restores the remembered phone number and remember-me flag from
 * preferences, offers navigation commands, and runs the login. Connexion posts the credentials
 * with spaces removed. On success it decompresses a gzip JSON profile, caches its parts with
 * Akavache, initializes the shared Data, and then replaces the application's main page. On failure
 * it maps HTTP status codes to dialogs and sets LoginBtnIsEnabled back to true.
 */
using AppPos.Models;
using AppPos.Service;
using AppPos.Views;
using AppPos.Views.Popup;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class LoginVM: BaseVM
    {
        /// <summary>
        /// Starts as true, so the login button is enabled when the screen first binds.
        /// </summary>
        bool loginBtnIsEnabled = true;
        public LoginVM()
        {
            // Any exception while reading preferences is swallowed, so Numero_Tel stays null and
            // SeSouvenirDeMois stays false.
            try
            {
                // Preferences.Get returns the string.Empty default when no number was saved, so
                // Numero_Tel is assigned only when a stored number exists.
                if (Xamarin.Essentials.Preferences.Get("Login", string.Empty).Length != 0)
                {
                    Numero_Tel = Xamarin.Essentials.Preferences.Get("Login", string.Empty);
                }
                SeSouvenirDeMois = Xamarin.Essentials.Preferences.Get("SeSouvenirDeMois", false);
                
            }
            catch (Exception)
            {

            }
        }

        public bool LoginBtnIsEnabled
        {
            get => loginBtnIsEnabled;
            set
            {
                loginBtnIsEnabled = value;
                OnPropertyChanged("LoginBtnIsEnabled");
            }
        }

        public bool IsValidated { get; set; }
        public bool SeSouvenirDeMois { get; set; }
        /// <summary>
        /// Public backing store for Numero_Tel; assigning it directly raises no PropertyChanged, so
        /// the bound field would not refresh.
        /// </summary>
        public string _Numero_Tel { get; set; }
        public string Numero_Tel
        {
            get
            {
                return _Numero_Tel;
            }
            set
            {
                _Numero_Tel = value;
                OnPropertyChanged("Numero_Tel");
            }
        }
        /// <summary>
        /// Raises no change notification; its bound value is only read when Connexion runs.
        /// </summary>
        public string Code_Acces { get; set; }
        public string ID_Appareil
        {
            get
            {
                return "";
            }
        }


        public List<operation> Historique { get; set; }
        public Command ForgotPasswordCommand { get; set; }
        /// <summary>
        /// Each read of this property builds a new Command that pushes the page onto the current
        /// main page's navigation stack.
        /// </summary>
        public ICommand GotoLoginCommand
        {
            get
            {
                return new Command(async () => await AppInstance.MainPage.Navigation.PushAsync(new Login()));
            }
        }

        public ICommand GotoNouveauCommand
        {
            get { return new Command(async () => await AppInstance.MainPage.Navigation.PushAsync(new Nouveau())); }
        }
        public ICommand AproposCMD
        {
            get { return new Command(async () => await AppInstance.MainPage.Navigation.PushAsync(new A_Propos())); }
        }
        public ICommand ContactsCMD
        {
            get { return new Command(async () => await AppInstance.MainPage.Navigation.PushAsync(new NousContacter())); }
        }
        public ICommand LoginCmd
        {
            get { return new Command(Connexion); }
        }
        public ICommand NouveauCmd
        {
            get { return new Command(Nouveau); }
        }

        /// <summary>
        /// Makes no server call: it shows the success alert, waits for it to close, then opens the
        /// login page.
        /// </summary>
        async void Nouveau()
        {
            await AppInstance.MainPage.DisplayAlert("Registration", "Your registration was successful", "OK");
            await AppInstance.MainPage.Navigation.PushAsync(new Login());
        }


        /// <summary>
        /// Both fields are validated before any request is sent. The phone check leaves
        /// LoginBtnIsEnabled unchanged, while the access-code check sets it to true.
        /// </summary>
        async void Connexion()
        {            
            // IsNullOrWhiteSpace already covers the empty case, so the test amounts to a
            // blank-or-null check.
            if (String.IsNullOrEmpty(Numero_Tel) || String.IsNullOrWhiteSpace(Numero_Tel))
            {
                MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le champ numéro de téléphone");
                return;
            }
            else if (String.IsNullOrEmpty(Code_Acces) || String.IsNullOrWhiteSpace(Code_Acces))
            {
                LoginBtnIsEnabled = true;
                MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le Code d'acces");
                return;
            }
            try
            {
                // Spaces are stripped only from the values that are sent, so "06 12 34" is posted
                // as "061234". The stored values at the steps below keep the text as typed.
                InfosLogin infos = new InfosLogin(Code_Acces.Replace(" ", ""), Numero_Tel.Replace(" ", ""));
                Loader.Show();
                HttpResponseMessage responses = await ApiCaller.Post(ApiRoutes.Login, infos);
                Loader.Hide();
                if (responses.IsSuccessStatusCode)
                {
                    // The access code is written to SecureStorage only after the server accepts
                    // the login.
                    await Xamarin.Essentials.SecureStorage.SetAsync("MotDePasse", Code_Acces);
                    // The number is saved only when remember-me is ticked. The flag itself is
                    // saved every time, so the next constructor restores the checkbox.
                    if (SeSouvenirDeMois)
                    {
                        Xamarin.Essentials.Preferences.Set("Login", Numero_Tel);
                    }
                    Xamarin.Essentials.Preferences.Set("SeSouvenirDeMois", SeSouvenirDeMois);
                    // The response body is read as a gzip stream and decoded into text, which is
                    // then parsed as the JSON profile.
                    using (Stream stream = await responses.Content.ReadAsStreamAsync())
                    using (GZipStream gzip = new GZipStream(stream, CompressionMode.Decompress))
                    using (StreamReader reader = new StreamReader(gzip))
                    {
                        string result = await reader.ReadToEndAsync();
                        string resul = await responses.Content.ReadAsStringAsync();
                        // Stores the login time with a one-hour expiration (TimeSpan of 1 hour, 0
                        // minutes, 0 seconds).
                        await Akavache.BlobCache.LocalMachine.InsertObject("Date_Derniere_Operation", DateTime.Now, new TimeSpan(1, 0, 0));
                        ProfileM allinfos = JsonConvert.DeserializeObject<ProfileM>(result);

                        // Each part of the profile is cached under its own key, while the access
                        // code goes to the Secure cache rather than LocalMachine.
                        await Akavache.BlobCache.LocalMachine.InsertObject("Produit", allinfos.Produit);
                        await Akavache.BlobCache.LocalMachine.InsertObject("LAbonnement_A_Renouveller", allinfos.LAbonnement_A_Renouveller);
                        await Akavache.BlobCache.LocalMachine.InsertObject("LCLient_Relance", allinfos.LCLient_Relance);
                        await Akavache.BlobCache.Secure.InsertObject("Code_Acces", Code_Acces);
                        await Akavache.BlobCache.LocalMachine.InsertObject("DataEvtetix", allinfos.dataEvtetix);
                        await Akavache.BlobCache.LocalMachine.InsertObject("UserData", allinfos.userData);
                        await Akavache.BlobCache.LocalMachine.InsertObject("Notification", allinfos.Notification);
                        // These calls run only after every cache insert above has completed.
                        await Data.InitUserDataAsync();
                        await Data.InitEvtetixDataAsync();
                        Data.Message = allinfos.Message_Notif;
                        Data.Display_Message = allinfos.Notifier;
                        // The optional update steps are awaited before the main page is replaced.
                        if (allinfos.UPDATE_DATA_POS)
                        {
                            await Task.Run(() => { return Tools.LoadData();  }); 
                        }
                        
                        if (allinfos.UPDATE_DATA_LOCATION)
                        {
                            await Task.Run(() => { return Task.FromResult(GeoPosition.GetCurrentLocation()); });
                        }
                        
                        // When Update_Evtetix_Pos is set, the root becomes the Mise_A_Jour page
                        // and PushServeur.Connect is not called. Otherwise the push connection
                        // opens and AppShell becomes the root.
                        if (allinfos.Update_Evtetix_Pos)
                        {
                            AppInstance.MainPage =  new NavigationPage(new Mise_A_Jour());
                        }
                        else
                        {
                            PushServeur.Connect();
                            AppInstance.MainPage = new AppShell();
                        }
                    }
                }
                else if (responses.StatusCode == HttpStatusCode.InternalServerError)
                {
                    // Each known error status sets LoginBtnIsEnabled back to true and shows its
                    // own message.
                    LoginBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Warning, "Erreur interne");
                }
                else if (responses.StatusCode == HttpStatusCode.ServiceUnavailable)
                {
                    LoginBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Error, "Service momentanément indisponible. Merci d’essayer plus tard !");
                }
                else if (responses.StatusCode == HttpStatusCode.NotFound)
                {
                    LoginBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Error, "Ce compte n'existe pas!");
                }
                else if (responses.StatusCode == HttpStatusCode.NotAcceptable)
                {
                    LoginBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Error, "Téléphone non reconnu. Merci de contacter la direction de ORBIS pour certifier votre compte.");
                }
                else if (responses.StatusCode == HttpStatusCode.BadRequest)
                {
                    LoginBtnIsEnabled = true;
                    // The body of a BadRequest is a JSON-encoded string, so it is deserialized
                    // before being shown.
                    string message = JsonConvert.DeserializeObject<string>(await responses.Content.ReadAsStringAsync());
                    MessageDialog.Show(MessageDialogType.Error, message);
                }
                else if (responses.StatusCode == HttpStatusCode.BadGateway)
                {
                    LoginBtnIsEnabled = true;
                    MessageDialog.Show(MessageDialogType.Error, "Veuillez vérifier votre connexion!");
                }
                else
                {
                    // Any other non-success status sets LoginBtnIsEnabled back to true without a
                    // message.
                    LoginBtnIsEnabled = true;
                }
            }

            catch (Exception e1)
            {
                // Catches failures from the request and also from decompressing, parsing or
                // caching after a successful response, and shows one generic failure message.
                LoginBtnIsEnabled = true;
                
                MessageDialog.Show(MessageDialogType.Error, "Echec connexion!");
            }
        }
    }
}
