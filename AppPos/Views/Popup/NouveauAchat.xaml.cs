/*
 * A popup that takes a phone number to top up, a quantity in UV and an access code, checks them
 * against cached operator and product data, asks for confirmation, then posts an encrypted
 * purchase. The OkBtn handler runs its checks in a fixed order and stops at the first failure,
 * showing a warning and re-enabling the button. When every check passes, a confirmation dialog
 * receives OKAction and CancelAction as callbacks. OKAction posts the request, reads a gzip JSON
 * reply, records the operation and refreshes cached display data. The static ID_Produit, read by
 * OKAction and Evaluer_Montant, and Data.PopUpIsOpen are shared across instances.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using AppPos.Models;
using AppPos.Service;
using AppPos.ViewsModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using static Xamarin.Essentials.Permissions;

namespace AppPos.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NouveauAchat : PopupPage
    {
        /// <summary>
        /// Holds an ID_Operateur value, not a product row id. It is set by the number-prefix lookup
        /// or by a radio button, and keeps its last value between popups because it is static.
        /// </summary>
        public static int ID_Produit = 0;
        public static string Produit = string.Empty;
        /// <summary>
        /// PU and Qte are written only by Evaluer_Montant. OKAction declares a local PU that hides
        /// this field.
        /// </summary>
        public static double PU = 0;
        public static double Qte = 0;

        /// <summary>
        /// Stored from the constructor and invoked only after a successful purchase, before the
        /// popups are closed.
        /// </summary>
        private readonly Action okendaction;
        public NouveauAchat(Action OkEndAction = null)
        {
            okendaction = OkEndAction;
            InitializeComponent();
            Setup();
        }
        private void Setup()
        {
            // Tapping outside cannot close the page, so it closes only through CancelBtn or
            // OKAction, which both clear Data.PopUpIsOpen.
            CloseWhenBackgroundIsClicked = false;

            OkBtn.Clicked += async (s, e) =>
            {
                ((Button)s).IsEnabled = false;
                if (string.IsNullOrWhiteSpace(NumeroRecharger.Value) || string.IsNullOrEmpty(NumeroRecharger.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le numéro à recharger!");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                // The length is counted after removing spaces, so "650 12 34 56" becomes
                // "650123456" (9 characters) and passes.
                if (NumeroRecharger.Value.Replace(" ", "").Length != 9)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le format du numero est incorrect!");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                var NumeroTelephoneRecharger = NumeroRecharger.Value.Replace(" ", "");
                // Only the first three digits pick the operator; a 9-digit number like "650123456"
                // yields prefix 650, matched exactly against Debut rather than as a range.
                // Non-digit characters leave the prefix 0, which matches no range.
                int.TryParse(NumeroTelephoneRecharger.Substring(0, 3), out var intNumeroTelephoneRecharger);
                //controle du numero a recharger
                ID_Produit = Data.Operateur_Plage_Numero.Where(c => c.Debut == intNumeroTelephoneRecharger).Select(c => c.ID_Operateur).FirstOrDefault();
                // This is the label of the first product for that operator. It is null when no
                // product matches, and the next check rejects that case.
                var Operateur = Data.Produit.Where(c => c.ID_Operateur == ID_Produit).Select(c => c.Libelle).FirstOrDefault();

                // FirstOrDefault on an int sequence gives 0 when no range's Debut equals the
                // prefix, so 0 means an unknown number.
                if (ID_Produit == 0 || string.IsNullOrWhiteSpace(Operateur) || string.IsNullOrEmpty(Operateur))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le numéro n'est pas reconu!");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                //Verification si le produit est actuellement livre ou pas
                var p = Data.Produit.Where(c => c.ID_Operateur == ID_Produit).FirstOrDefault();
                // p comes from the same query that produced a non-empty Operateur, so a product
                // exists at this point.
                if (p.Actif == false)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Désolé pour le moment, nous ne livrons pas ce produit!");
                    ((Button)s).IsEnabled = true;
                    return;
                }


                //Quantite
                                
                if (string.IsNullOrWhiteSpace(Quantite.Value) || string.IsNullOrEmpty(Quantite.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer la quantité à recharger!");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                // Spaces are stripped because the entry may show thousands separators; non-numeric
                // or oversized input gets the same message.
                if (!int.TryParse(Quantite.Value.Replace(" ", ""), out var quantite) || quantite < p.Minimum_POS)
                {
                    // The warning shows the product's Minimum_POS with thousands separators.
                    MessageDialog.Show(MessageDialogType.Warning, "Vous ne pouvez acheter moins de " + SeparateurMillier.Separateur(p.Minimum_POS) + " UV");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                //Code d'acces
                if (string.IsNullOrWhiteSpace(Code_Acces.Value) || string.IsNullOrEmpty(Code_Acces.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer votre Code Acces!");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                // The typed code is lowercased before the comparison. A missing stored value
                // becomes an empty string, which never equals the non-blank entry checked above.
                if (!(await SecureStorage.GetAsync("MotDePasse") ?? string.Empty).Equals(Code_Acces.Value.ToLower()))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous avez indiqué un code incorrect!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
              


                OkBtn.IsVisible = false;
                loading.IsRunning = true;
                var devise = Data.globalData.Devise;
                // The amount comes from Evaluer_Montant, using the ID_Produit set by the prefix
                // lookup. Show is not awaited, so the lines below run without waiting for the
                // user's choice.
                MessageDialog.Show(MessageDialogType.Confirmation, string.Format("Confirmation recharge PDV & fusion @ {0} & {1} @ Quantité & {2} UV  @ Montant & {3} {4} ", Operateur, FormatNumeroTelephone.FormatNumero(NumeroRecharger.Value.Replace(" ", "")), SeparateurMillier.Separateur(int.Parse(Quantite.Value.Replace(" ", ""))), SeparateurMillier.Separateur(Evaluer_Montant()), devise), true, OKAction, CancelAction, true);
                ((Button)s).IsEnabled = true;
                OkBtn.IsVisible = true;
                loading.IsVisible = false;
            };

            CancelBtn.Clicked += async (s, e) =>
            {
                Data.PopUpIsOpen = false;
                // The flag is cleared before the pop so that Show can open a new popup afterwards.
                await Navigation.PopPopupAsync().ConfigureAwait(false);
            };
        }
        /// <summary>
        /// A second popup is not pushed while Data.PopUpIsOpen is set. The push is not awaited.
        /// </summary>
        public static void Show(Action OkEndAction = null)
        {
            if (!Data.PopUpIsOpen)
            {
                Data.PopUpIsOpen = true;
                Application.Current.MainPage.Navigation.PushPopupAsync(new NouveauAchat(OkEndAction));
            }
        }
        public async void OKAction()
        {
            #region appel api
            try
            {
                // The flag is cleared first, so a new popup can be opened whatever the request's
                // outcome.
                Data.PopUpIsOpen = false;

                var achatmodel = new AchatM();
                achatmodel.ID_Client = Data.userData.ID_Client;
                // Montant carries the encrypted quantity string, not the priced amount.
                achatmodel.Montant = Cryptage_Decryptage.Encrypt(Quantite.Value.Replace(" ", ""));
                achatmodel.NumeroRecharger = Cryptage_Decryptage.Encrypt(NumeroRecharger.Value.Replace(" ", ""));
                // The stored password is sent, not the code typed in the form.
                achatmodel.Code_Acces = Cryptage_Decryptage.Encrypt(await SecureStorage.GetAsync("MotDePasse") ?? string.Empty);
                achatmodel.Nom = "";

                Loader.Show();
                var response = await ApiCaller.Post(ApiRoutes.AchatPdv, achatmodel);
                Loader.Hide();
                if (response.IsSuccessStatusCode)
                {
                    // Remembers the number under a key per operator, for example "Produit_id_2",
                    // which Produit_CheckedChanged reads back.
                    Preferences.Set("Produit_id_" + ID_Produit.ToString(), NumeroRecharger.Value.Replace(" ", ""));
                    var stream = await response.Content.ReadAsStreamAsync();
                    // A successful body is read as gzip-compressed JSON, while error bodies below
                    // are read as plain strings.
                    using (var ds = new System.IO.Compression.GZipStream(stream, System.IO.Compression.CompressionMode.Decompress))
                    using (var reader = new System.IO.StreamReader(ds))
                    {
                        var json = await reader.ReadToEndAsync();

                        var ret = JsonConvert.DeserializeObject<ItemElement>(json);
                        var PU = Data.Produit.Where(c => c.ID_Operateur == ID_Produit).Select(c => c.Prix_Unitaire).FirstOrDefault();
                        // The amount passed is quantity times unit price, cut to an int. For
                        // example, 1500 UV at 0.98 gives 1470.
                        await Operation.SetEvtetix(ID_Produit, (int)(int.Parse(Quantite.Value.Replace(" ", "")) * PU), int.Parse(Quantite.Value.Replace(" ", "")), NumeroRecharger.Value.Replace(" ", ""), ret.ID_Element, ret.Message, achatmodel.Nom, (int)transactionstype.Achat, 0, DateTime.Now, DateTime.Now);

                        //Sauvegarde des datas a afficher sur le EVTETIX
                        // Awaited so the cache is written before InitEvtetixDataAsync reloads from it.
                        await BlobCache.LocalMachine.InsertObject("DataEvtetix", ret.dataEvtetix);

                        await Data.InitEvtetixDataAsync();
                        if (okendaction != null) okendaction();
                        await Navigation.PopAllPopupAsync().ConfigureAwait(false);
                    }
                }
                else
                {
                    // BadGateway and Unauthorized get fixed messages. Any other failure status is
                    // expected to carry a Message_RetourM body.
                    if (response.StatusCode == HttpStatusCode.BadGateway)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Accès interdit ");
                    }
                    else
                    {
                        var ret = JsonConvert.DeserializeObject<Models.Message_RetourM>(await response.Content.ReadAsStringAsync());
                        MessageDialog.Show(MessageDialogType.Warning, "Echec : " + ret.Message);
                    } 
                }   

                achatmodel = null;
            }
            catch (Exception)
            {
                // Any exception reaches this single message, including from the network call,
                // decompression, deserialization or quantity parsing.
                MessageDialog.Show(MessageDialogType.Warning, "Echec Creation. ");                
            }
            #endregion
        }

        /// <summary>
        /// Only clears the flag. The popup itself stays open for another attempt.
        /// </summary>
        public void CancelAction()
        {
            Data.PopUpIsOpen = false;
        }

        /// <summary>
        /// Multiplies the first matching product's Prix_Unitaire by the space-stripped quantity, so
        /// a price of 1.0 and "2 000" give 2000. The result is 0 for a blank quantity, for no
        /// matching product (the default price is 0), or when parsing throws.
        /// </summary>
        public double Evaluer_Montant()
        {
            try {
                PU = Data.Produit.Where(c => c.ID_Operateur == ID_Produit).Select(c => c.Prix_Unitaire).FirstOrDefault();

                Qte = 0;
                if (!string.IsNullOrWhiteSpace(Quantite.Value) && !string.IsNullOrEmpty(Quantite.Value))
                {
                    Qte = Int32.Parse(Quantite.Value.Replace(" ", ""));
                }
                return PU * Qte;
            }
            catch (Exception)
            {
                return 0;
            }

        }

        /// <summary>
        /// rb.Value must hold an integer operator id. Checking a button restores the last number
        /// bought for that id, or clears the field if none was saved.
        /// </summary>
        private void Produit_CheckedChanged(object sender, CheckedChangedEventArgs e)
        {
            RadioButton rb = sender as RadioButton;

            if (rb.IsChecked)
            {
                ID_Produit = int.Parse( rb.Value.ToString());
                var NumeroMemoire = Preferences.Get(("Produit_id_" + ID_Produit.ToString()), "");
                if (string.IsNullOrEmpty(NumeroMemoire) || string.IsNullOrWhiteSpace(NumeroMemoire))
                {
                    NumeroRecharger.Value = "";
                }
                else
                {
                    NumeroRecharger.Value = NumeroMemoire;
                }
            }
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Focus is set on each appearance so the number can be typed at once.
            NumeroRecharger.SetFocus();
        }
    }
}
