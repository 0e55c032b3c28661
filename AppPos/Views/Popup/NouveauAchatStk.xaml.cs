/*
 * A popup that sells top-up credit from the user's stock. The user enters a phone number, an
 * amount and an access code. Verification checks them against cached data in Data (number ranges,
 * products, balance) and against the value in SecureStorage, then opens a confirmation dialog. On
 * confirm, OKAction posts the encrypted purchase, reads a gzip JSON reply, records the operation
 * and caches the returned balance data. The static ID_Produit carries the product from
 * Verification to OKAction. Data.PopUpIsOpen stops a second popup from opening, and
 * vm.VenteBtnIsEnabled is turned off while a sale is being checked or sent.
 */
using Akavache;
using AppPos.Models;
using AppPos.Service;
using AppPos.ViewsModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NouveauAchatStk : Rg.Plugins.Popup.Pages.PopupPage
    {
        /// <summary>
        /// Setup must run after InitializeComponent because it subscribes to OkBtn and CancelBtn,
        /// which InitializeComponent creates.
        /// </summary>
        public NouveauAchatStk(Action OkEndAction = null)
        {
            okendaction = OkEndAction;
            InitializeComponent();
            Setup();
        }

        public static string Produit = string.Empty;
        public static double PU = 0;
        public static double Qte = 0;
        /// <summary>
        /// Static, so it is shared by every instance; Verification sets it and OKAction reads it
        /// after confirmation.
        /// </summary>
        public static int ID_Produit;

        protected override void OnAppearing()
        {
            base.OnAppearing();
            NumeroRecharger.SetFocus();
        }

        /// <summary>
        /// Called after a successful purchase, before all popups are closed.
        /// </summary>
        private Action okendaction;

        private void Setup()
        {
            // With background taps ignored, the popup closes only through the buttons, which are
            // the paths that reset Data.PopUpIsOpen.
            CloseWhenBackgroundIsClicked = false;

            OkBtn.Clicked += (s, e) =>
            {
                Verification();
            };

            CancelBtn.Clicked += async (s, e) =>
            {
                // The flag is cleared before popping so that a later Show call can open the popup
                // again.
                Data.PopUpIsOpen = false;
                await Navigation.PopPopupAsync().ConfigureAwait(false);
            };
        }

        /// <summary>
        /// If Data.PopUpIsOpen is already true the call does nothing, so two quick taps open one
        /// popup. The push is not awaited.
        /// </summary>
        public static void Show(Action OkEndAction = null)
        {
            if (!Data.PopUpIsOpen)
            {
                Data.PopUpIsOpen = true;
                Application.Current.MainPage.Navigation.PushPopupAsync(new NouveauAchatStk(OkEndAction));
            }
        }

        public async void OKAction()
        {
            try
            {
                Data.PopUpIsOpen = false;

                AchatM achatmodel = new AchatM();
                achatmodel.ID_Client = Data.userData.ID_Client;
                // Spaces are removed before encryption, so "25 000" is sent as "25000"; the amount
                // goes in Montant.
                achatmodel.Montant = Cryptage_Decryptage.Encrypt(Quantite.Value.Replace(" ", ""));
                achatmodel.NumeroRecharger = Cryptage_Decryptage.Encrypt(NumeroRecharger.Value.Replace(" ", ""));
                // If nothing is stored under "MotDePasse", an empty string is encrypted instead.
                achatmodel.Code_Acces = Cryptage_Decryptage.Encrypt(await SecureStorage.GetAsync("MotDePasse") ?? string.Empty);
                achatmodel.Nom = "";

                Loader.Show();

                HttpResponseMessage response = await ApiCaller.Post(ApiRoutes.AchatStk, achatmodel);
                Loader.Hide();
                if (response.IsSuccessStatusCode)
                {
                    // A successful body is gzip-compressed JSON. The error branch below reads its
                    // body as plain text instead.
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    using (GZipStream gzipStream = new GZipStream(stream, CompressionMode.Decompress))
                    using (StreamReader reader = new StreamReader(gzipStream))
                    {
                        string result = await reader.ReadToEndAsync();
                        ItemElement Retour = JsonConvert.DeserializeObject<ItemElement>(result);

                        // FirstOrDefault yields 0 when no product matches. Example: quantity 25000
                        // with PriceOne 0.95 gives 23750 after the int cast truncates.
                        double PriceOne = Data.Produit.Where(c => c.ID_Operateur == ID_Produit).Select(c => c.Prix_Unitaire).FirstOrDefault();
                        await Operation.SetEvtetix(ID_Produit, (int)(int.Parse(Quantite.Value.Replace(" ", "")) * PriceOne), int.Parse(Quantite.Value.Replace(" ", "")), NumeroRecharger.Value, Retour.ID_Element, Retour.Message, achatmodel.Nom, 1, 0, DateTime.Now, DateTime.Now);

                        // The returned balance data is stored under the "DataEvtetix" key; the
                        // insert is not awaited.
                        Akavache.BlobCache.LocalMachine.InsertObject<DataEvtetix>("DataEvtetix", Retour.dataEvtetix);

                        Data.InitEvtetixDataAsync();

                        Quantite = null;
                        NumeroRecharger = null;
                        Code_Acces = null;
                        vm.VenteBtnIsEnabled = true;

                        if (okendaction != null)
                        {
                            okendaction?.Invoke();
                        }

                        // Closes every popup on the navigation stack, not just this one.
                        await Navigation.PopAllPopupAsync().ConfigureAwait(false);
                    }
                }
                else
                {
                    // 502 and 401 get fixed messages. Any other failure status is parsed as a
                    // Message_RetourM and its Message is shown.
                    if (response.StatusCode == HttpStatusCode.BadGateway)
                    {
                        vm.VenteBtnIsEnabled = true;
                        MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                        return;
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        vm.VenteBtnIsEnabled = true;
                        MessageDialog.Show(MessageDialogType.Warning, "Accès interdit ");
                        return;
                    }
                    else
                    {
                        vm.VenteBtnIsEnabled = true;
                        Models.Message_RetourM Retour = JsonConvert.DeserializeObject<Models.Message_RetourM>(await response.Content.ReadAsStringAsync());
                        MessageDialog.Show(MessageDialogType.Warning, "Echec : " + (Retour.Message));
                    }
                }
            }
            catch (Exception)
            {
                // Any exception, including a parse or network failure, ends here with a generic
                // message, and the sale button is enabled again.
                vm.VenteBtnIsEnabled = true;
                MessageDialog.Show(MessageDialogType.Warning, "Echec Creation. ");
            }
        }

        /// <summary>
        /// Passed to the confirmation dialog; it only clears the open flag.
        /// </summary>
        public void CancelAction()
        {
            Data.PopUpIsOpen = false;
        }

        /// <summary>
        /// The checks run in a fixed order and each rejection re-enables the sale button. After
        /// confirmation is shown, the button stays disabled until OKAction finishes.
        /// </summary>
        private async void Verification()
        {
            try
            {
                vm.VenteBtnIsEnabled = false;

                // IsNullOrWhiteSpace already covers the empty case.
                if (string.IsNullOrWhiteSpace(NumeroRecharger.Value) || string.IsNullOrEmpty(NumeroRecharger.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le numéro à recharger!");
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                // Spaces are ignored, so "123 45 67 89" becomes nine digits and passes.
                if(NumeroRecharger.Value.Replace(" ","").Length != 9)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le format du numero est incorrect!");
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                string numero = NumeroRecharger.Value.Replace(" ", "");
                // The first three digits are the range prefix, so "123456789" gives 123. A
                // non-digit prefix makes int.Parse throw, and the catch shows its message.
                int intNumeroTelephoneRecharger = int.Parse(numero.Substring(0, 3));

                // FirstOrDefault gives 0 when no range starts with the prefix; the check below
                // rejects that case.
                ID_Produit = Data.Operateur_Plage_Numero.Where(c => c.Debut == intNumeroTelephoneRecharger).Select(c => c.ID_Operateur).FirstOrDefault();
                // The product label, which later appears in the confirmation text.
                string Operateur = Data.Produit.Where(c => c.ID_Operateur == ID_Produit).Select(c => c.Libelle).FirstOrDefault();

                if (ID_Produit == 0 || string.IsNullOrWhiteSpace(Operateur) || string.IsNullOrEmpty(Operateur))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le numéro n'est pas reconu!");
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                // The product is fetched again for its Actif and Multiple values.
                var produit = Data.Produit.Where(c => c.ID_Operateur == ID_Produit).FirstOrDefault();
                if (!produit.Actif)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Désolé pour le moment, nous ne livrons pas ce produit!");
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                if (string.IsNullOrWhiteSpace(Quantite.Value) || string.IsNullOrEmpty(Quantite.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer la quantité à recharger!");
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                if (string.IsNullOrWhiteSpace(vm.Code_Acces) || string.IsNullOrEmpty(vm.Code_Acces))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer votre Code Acces!");
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                // Only the input is lowercased, so it matches only when the stored value equals
                // that lowercase form.
                if (!(await SecureStorage.GetAsync("MotDePasse") ?? string.Empty).Equals(vm.Code_Acces.ToLower()))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous avez indiqué un code incorrect!");
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                // The amount must be a positive step of Multiple. For example, with Multiple 1000,
                // 25000 passes and 25500 or 0 is rejected.
                if (int.Parse(Quantite.Value.Replace(" ", "")) <= 0 || int.Parse(Quantite.Value.Replace(" ", "")) % produit.Multiple != 0)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le montant dois être un multiple de : " + SeparateurMillier.Separateur(produit.Multiple));
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                // The balance is truncated to int. With Solde 25000.9, the limit is 25000 and an
                // amount of 25001 is refused.
                if (int.Parse(Quantite.Value.Replace(" ", "")) > (int)Data.dataEvtetix.Solde)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Votre solde est de : " + SeparateurMillier.Separateur((int)Data.dataEvtetix.Solde));
                    vm.VenteBtnIsEnabled = true;
                    return;
                }

                // OKAction runs if the user confirms, CancelAction if they cancel.
                MessageDialog.Show(MessageDialogType.Confirmation, string.Format("Confirmation transfert client & fusion @ {0} & {1} @ Motant & {2} GNF ", Operateur, NumeroRecharger.Value, SeparateurMillier.Separateur(int.Parse(Quantite.Value.Replace(" ", "")))), true, OKAction, CancelAction, true);
            }
            catch (Exception ex)
            {
                // Mostly parse failures from int.Parse on the number or the amount.
                MessageDialog.Show(MessageDialogType.Warning, ex.Message);
                vm.VenteBtnIsEnabled = true;
            }
        }
    }
}
