/*
 * Shows a popup that gathers a TV re-subscription (subscription number, client phone, client name
 * and access code), checks it, looks the decoder up, asks for confirmation and then submits it.
 * The static Show opens at most one instance, guarded by Data.PopUpIsOpen, and checking a radio
 * button fills the static fields ID_Abonnement_Canal, Formule, PU and Commission from
 * Data.Abonnement_Canal. The OK button runs local checks, calls ApiRoutes.InfosTV and hands
 * OKAction and CancelAction to a confirmation dialog. OKAction posts to ApiRoutes.Canal, reads a
 * gzip JSON reply, records the operation, caches the new balance, reloads data and closes every
 * popup.
 */
using System;
using System.Linq;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using AppPos.Models;
using AppPos.Service;
using AppPos.ViewsModels;
using Newtonsoft.Json;
using System.Net;
using Xamarin.Forms.Xaml;
using System.IO;
using System.IO.Compression;
using System.Reactive.Linq;
using Akavache;

namespace AppPos.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NouveauCanalPlus : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Static, so the chosen formula is shared by every instance; Show resets it to 0 and the
        /// OK handler refuses to go on while it is 0, so a radio button must be checked in each new
        /// popup.
        /// </summary>
        public static int ID_Abonnement_Canal = 0;
        public static string Formule = string.Empty;
        /// <summary>
        /// Price of the chosen formula, compared with the balance before submitting and cast to int
        /// when the operation is recorded, so 12500.75 is stored as 12500.
        /// </summary>
        public static double PU = 0;
        public static double Commission = 0;
        Action okendaction;
        /// <summary>
        /// Each optional argument pre-fills its entry only when it holds a non-blank character;
        /// null, "" or "   " leaves the entry as the XAML sets it.
        /// </summary>
        public NouveauCanalPlus(Action OkEndAction = null, string Numero_Abonnement = null, string Numero_Client = null, string Nom_Client = null)
        {
            okendaction = OkEndAction;
            InitializeComponent();

            if (!string.IsNullOrEmpty(Numero_Abonnement) && !string.IsNullOrWhiteSpace(Numero_Abonnement))
            {
                NumeroAbonnement.Value = Numero_Abonnement;
            }
            if (!string.IsNullOrEmpty(Numero_Client) && !string.IsNullOrWhiteSpace(Numero_Client))
            {
                TelephoneAbonne.Value = Numero_Client;
            }
            if (!string.IsNullOrEmpty(Nom_Client) && !string.IsNullOrWhiteSpace(Nom_Client))
            {
                NomAbonne.Value = Nom_Client;
            }
            // Runs after InitializeComponent because it attaches handlers to controls created by
            // the XAML.
            Setup();
        }

        void Setup()
        {
            // With background taps ignored, the popup closes only through the Cancel button or
            // after a successful submit, both of which clear Data.PopUpIsOpen.
            CloseWhenBackgroundIsClicked = false;

            // The button is disabled at once to block double taps; every failed check below
            // re-enables it and returns, so only the first failing rule is reported.
            OkBtn.Clicked += async (s, e) =>
            {
                ((Button)s).IsEnabled = false;
                if (ID_Abonnement_Canal == 0)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez choisir une formule d'abonnement!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                if (string.IsNullOrWhiteSpace(NumeroAbonnement.Value) || string.IsNullOrEmpty(NumeroAbonnement.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le numéro de réabonnement!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // Spaces are ignored when counting, so "1234 5678 9012 34" has 14 characters and
                // passes while 13 or 15 digits are rejected.
                if (NumeroAbonnement.Value.Replace(" ", "").Length != 14)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le format du numero de réabonnement est incorrect!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                if (string.IsNullOrWhiteSpace(TelephoneAbonne.Value) || string.IsNullOrEmpty(TelephoneAbonne.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le numéro de téléphone du client!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                if (string.IsNullOrWhiteSpace(NomAbonne.Value) || string.IsNullOrEmpty(NomAbonne.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le nom du client!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // Uses the cached balance; with PU 15000 and Solde 10000 the warning shows the
                // balance and nothing is sent.
                if (PU > Data.dataEvtetix.Solde)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Votre solde est de : " + SeparateurMillier.Separateur(Data.dataEvtetix.Solde) + Data.globalData.Devise);
                    ((Button)s).IsEnabled = true;
                    return;
                }
                if (string.IsNullOrWhiteSpace(Code_Acces.Value) || string.IsNullOrEmpty(Code_Acces.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer votre Code Acces!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // The stored code is compared with the entry in lower case, so this only
                // matches if the preference was saved in lower case.
                if (!(await SecureStorage.GetAsync("MotDePasse") ?? string.Empty).Equals(Code_Acces.Value.ToLower()))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous avez indiqué un code incorrect!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // The OK button is hidden and the spinner shown while the decoder lookup runs.
                OkBtn.IsVisible = false;
                loading.IsRunning = true;
                loading.IsVisible = true;
                try
                {
                    var Devise = Data.globalData.Devise;
                    Abonnement a = new Abonnement()
                    {
                        ID_Client = Data.userData.ID_Client,
                        Numero_Abonnement = NumeroAbonnement.Value
                    };
                    // Looks up the decoder by the number as typed; the reply supplies the current
                    // formula, end date, holder name and address shown in the confirmation.
                    var resp = await ApiCaller.PostTV(ApiRoutes.InfosTV, a);
                    if (resp.IsSuccessStatusCode)
                    {
                        InformationAbonnementM info = JsonConvert.DeserializeObject<InformationAbonnementM>
                                (await resp.Content.ReadAsStringAsync());

                        // The two checks require formula id 5 to be picked exactly when the
                        // returned formula, trimmed and lower-cased, equals the fixed name tested;
                        // either mismatch restores the button and stops before any confirmation.
                        if (info.Formule.Trim().ToLower().Equals("easytv") && ID_Abonnement_Canal != 5)
                        {
                            MessageDialog.Show(MessageDialogType.Warning, "Ce numéro est un décodeur EASY TV, veuillez choisir la formule EASY TV.");
                            OkBtn.IsVisible = true;
                            loading.IsRunning = false;
                            ((Button)s).IsEnabled = true;
                            return;
                        }
                        if (!info.Formule.Trim().ToLower().Equals("easytv") && ID_Abonnement_Canal == 5)
                        {
                            MessageDialog.Show(MessageDialogType.Warning, "Ce numéro est un décodeur CANAL +, veuillez choisir la formule CANAL +.");
                            OkBtn.IsVisible = true;
                            loading.IsRunning = false;
                            ((Button)s).IsEnabled = true;
                            return;
                        }

                        // The text uses " @ " between rows and " & " between label and value.
                        // OKAction submits and CancelAction only clears the open flag.
                        MessageDialog.Show(MessageDialogType.Confirmation,
                            "Confirmation réabonnement & fusion" +
                            " @ Numéro & " + NumeroAbonnement.Value +
                            " @ Formule & " + Formule +
                            " @ Prix & " + SeparateurMillier.Separateur(PU) + " " + Devise +
                            " @ Commission & " + SeparateurMillier.Separateur(Commission) + " " + Devise +
                            " @ " + NomAbonne.Value +
                            " & " + FormatNumeroTelephone.FormatNumero(TelephoneAbonne.Value.Replace(" ", "")) +
                            " @ Date fin & " + info.Date_Fin_Abonnement +
                            " @ Nom & " + info.Noms_Prenoms +
                            " @ Adresse & " + info.Adresse +
                            " @ Précèdent & " + info.Formule, true, OKAction, CancelAction, true);
                        ((Button)s).IsEnabled = true;

                        // The confirmation dialog is shown without waiting, so the button and
                        // spinner are reset straight away and the popup stays open behind it.
                        OkBtn.IsVisible = true;
                        loading.IsRunning = false;
                    }
                    else
                    {
                        // Error replies: 500 gives a fixed message, 400 shows the Message field of
                        // the JSON body, any other status a generic message.
                        if (resp.StatusCode == HttpStatusCode.InternalServerError)
                        {
                            MessageDialog.Show(MessageDialogType.Warning, "Erreur interne"); OkBtn.IsVisible = true;
                            loading.IsVisible = false;
                            ((Button)s).IsEnabled = true;
                        }
                        else if (resp.StatusCode == HttpStatusCode.BadRequest)
                        {
                            Models.Message_RetourM Erreur_Retour = JsonConvert.DeserializeObject<Models.Message_RetourM>
                                (await resp.Content.ReadAsStringAsync());
                            MessageDialog.Show(MessageDialogType.Warning, "Echec : " + Erreur_Retour.Message);
                            OkBtn.IsVisible = true;
                            loading.IsVisible = false;
                            ((Button)s).IsEnabled = true;
                        }
                        else
                        {
                            OkBtn.IsVisible = true;
                            loading.IsVisible = false;
                            ((Button)s).IsEnabled = true;
                            MessageDialog.Show(MessageDialogType.Warning, "Erreur!");
                        }
                    }
                }
                catch (Exception ex)
                {
                    throw ex;
                }
            };
            // Clears the open flag before closing so a later Show can open a new popup.
            CancelBtn.Clicked += async (s, e) =>
             {
                 Data.PopUpIsOpen = false;
                 await Navigation.PopPopupAsync(true).ConfigureAwait(false);
             };
        }
        /// <summary>
        /// Entry point for callers; if a popup is already marked open, the call does nothing, so
        /// popups never stack. The push is not awaited.
        /// </summary>
        public static void Show(Action OkEndAction = null,
            string Numero_Abonnement = null, string Numero_Client = null, string Nom_Client = null)
        {
            if (!Data.PopUpIsOpen)
            {
                Data.PopUpIsOpen = true;
                ID_Abonnement_Canal = 0;
                Application.Current.MainPage.Navigation.PushPopupAsync(new NouveauCanalPlus(OkEndAction, Numero_Abonnement, Numero_Client, Nom_Client), true);
            }
        }
        /// <summary>
        /// Called by the confirmation dialog's OK branch. The flag is cleared first, so a failed
        /// submit leaves this popup open but no longer guarded.
        /// </summary>
        async public void OKAction()
        {
            Data.PopUpIsOpen = false;
            try
            {
                Abonnement_Canal_ClientM abo = new Abonnement_Canal_ClientM();
                abo.ID_Client = Data.userData.ID_Client;
                abo.ID_Abonnement_Canal = ID_Abonnement_Canal;
                // Spaces are removed from the number and phone before sending, so "1234 5678 9012
                // 34" is sent as 12345678901234.
                abo.Numero_Abonnement = NumeroAbonnement.Value.Replace(" ", "");
                // Only the spaces around the name are removed, so "Jean Dupont" is sent as is.
                abo.Nom = NomAbonne.Value.Trim();
                abo.Telephone = TelephoneAbonne.Value.Replace(" ", "");
                // The stored code is sent, not the typed entry, which was only compared with it.
                abo.Code_Access = await SecureStorage.GetAsync("MotDePasse") ?? string.Empty;
                abo.Client_Direct = false;
                Loader.Show();
                var resp = await ApiCaller.Post(ApiRoutes.Canal, abo);

                // The loader is hidden before the status is tested, so it is gone on both the
                // success and the error paths.
                Loader.Hide();
                if (resp.IsSuccessStatusCode)
                {
                    // The success body is gzip-compressed JSON; it is decompressed and read as a
                    // string before being parsed into ItemElement, and the using blocks dispose
                    // the reader, gzip stream and response stream.
                    Stream clearStream = await resp.Content.ReadAsStreamAsync();

                    using (clearStream)
                    using (GZipStream decompressionStream = new GZipStream(clearStream, CompressionMode.Decompress))
                    using (StreamReader reader = new StreamReader(decompressionStream))
                    {
                        string result = await reader.ReadToEndAsync();
                        ItemElement retour = JsonConvert.DeserializeObject<ItemElement>(result);

                        // Records the operation locally with the returned element id and message,
                        // using the same truncated price for both amount arguments and the current
                        // time for both dates.
                        await Operation.SetEvtetix(ID_Abonnement_Canal, (int)PU, (int)PU,
                            NumeroAbonnement.Value.Replace(" ", ""), retour.ID_Element, retour.Message, abo.Nom, 5, 0, DateTime.Now, DateTime.Now);

                        // The new balance is written to the cache before Data.InitEvtetixDataAsync, so
                        // the reload picks it up and later balance checks use it.
                        await BlobCache.LocalMachine.InsertObject<DataEvtetix>("DataEvtetix", retour.dataEvtetix);
                        await Data.InitEvtetixDataAsync();
                        // The caller's callback runs after the data reload, so it sees the new
                        // balance; then every open popup, including this one, is closed.
                        if (okendaction != null) { okendaction?.Invoke(); }
                        await Navigation.PopAllPopupAsync(true).ConfigureAwait(false);

                        retour = null;
                    }
                }
                else
                {
                    // Error replies: 502 asks the user to check the connection, 401 reports denied
                    // access, any other status shows the Message field of the JSON body.
                    if (resp.StatusCode == HttpStatusCode.BadGateway)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                    }
                    else if (resp.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Accès interdit ");
                    }
                    else
                    {
                        Models.Message_RetourM Erreur_Retour = JsonConvert.DeserializeObject<Models.Message_RetourM>
                                (await resp.Content.ReadAsStringAsync());
                        MessageDialog.Show(MessageDialogType.Warning, "Echec : " + Erreur_Retour.Message);
                    }
                }

                abo = null;
            }
            catch (Exception)
            {
                // Any exception in the submit, including a body that fails to parse, ends here
                // with a single generic message.
                MessageDialog.Show(MessageDialogType.Warning, "Echec Creation. ");
            }
        }
        /// <summary>
        /// Passed as the confirmation's cancel branch; it only clears the flag, leaving the popup
        /// open so the user can edit and press OK again.
        /// </summary>
        public void CancelAction()
        {
            Data.PopUpIsOpen = false;
        }
        /// <summary>
        /// Fires for both checking and unchecking; only the newly checked button updates the
        /// statics. Its Value must parse as an int, and an id missing from Data.Abonnement_Canal
        /// gives PU 0, Commission 0 and a null Formule through FirstOrDefault.
        /// </summary>
        private void Produit_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            var Radio = sender as RadioButton;
            if (Radio.IsChecked)
            {
                ID_Abonnement_Canal = int.Parse(Radio.Value.ToString());
                PU = Data.Abonnement_Canal.Where(c => c.ID_Abonnement_Canal == ID_Abonnement_Canal).Select(c => c.Montant).FirstOrDefault();
                Formule = Data.Abonnement_Canal.Where(c => c.ID_Abonnement_Canal == ID_Abonnement_Canal).Select(c => c.Libelle).FirstOrDefault();
                Commission = Data.Abonnement_Canal.Where(c => c.ID_Abonnement_Canal == ID_Abonnement_Canal).Select(c => c.Commission).FirstOrDefault();
            }
        }

        /// <summary>
        /// Adds nothing to the base behaviour; all setup is done in the constructor through Setup.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
        }
    }
}
