using AppPos.Models;
using AppPos.Service;
using AppPos.ViewsModels;
using AppPos.Views.Assistance;
using AppPos.Views.OperationEspace;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Net.Http.Headers;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppPos.Views.Popup
{
    public partial class NouveauRetrait : Rg.Plugins.Popup.Pages.PopupPage
    {
        public static int ID_Mode_Paiement = 0;
        Action okendaction;
        public NouveauRetrait(Action OkEndAction = null)
        {
            okendaction = OkEndAction;
            InitializeComponent();
            Setup();
        }
        void Setup()
        {
            this.CloseWhenBackgroundIsClicked = false;
            OkBtn.Clicked += (s,e)=>
            {
                ((Button)s).IsEnabled = false;
                if (string.IsNullOrWhiteSpace(Numero_Telephone.Value) || (string.IsNullOrEmpty(Numero_Telephone.Value)))
                {
                    MessageDialog.Show(MessageDialogStyle.OK, "Vous devez indiquer le numéro à débiter!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // Spaces are ignored before the length check, so "691 234 567" counts as 9
                // characters.
                if ((Numero_Telephone.Value.Replace(" ", "")).Length != 9)
                {
                    MessageDialog.Show(MessageDialogStyle.OK, "Le format du numero est incorrect!");
                    ((Button)s).IsEnabled =true;
                    return;
                }
                string CompteStringIn = Numero_Telephone.Value.ToString().Replace(" ","");
                // The first three digits of the 9-digit number select the operator. They must
                // match an Operateur_Plage_Numero.Debut exactly. For example "691 23 45 67"
                // becomes 691. Non-digit characters make int.Parse throw here, because the length
                // check does not check the content.
                int intNumeroTelephoneDebiter = int.Parse(CompteStringIn.Substring(0, 3));
                if ((from c in Data.Operateur_Plage_Numero where c.Debut == intNumeroTelephoneDebiter select c.ID_Operateur).Count() == 0)
                {
                    MessageDialog.Show(MessageDialogStyle.OK, "Le numéro renseigné ne correspond à aucun mode de paiement.");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // Only the first matching range is used when several ranges share the same prefix.
                // The count check above guarantees at least one match.
                int id_operateur = (from c in Data.Operateur_Plage_Numero where c.Debut == intNumeroTelephoneDebiter select c.ID_Operateur).FirstOrDefault();
                // Only a payment mode flagged Retrait for this operator can be used. This
                // overwrites any mode picked with the radio buttons.
                var modepaiement = (from c in Data.ModePaiement where c.ID_Operateur == id_operateur && c.Retrait select c).FirstOrDefault();
                if (modepaiement == null)
                {
                    MessageDialog.Show(MessageDialogStyle.OK, "Retrait impossible pour cet opérateur.");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                // ID_Mode_Paiement is static, so its value carries over to the next popup instance
                // and is shared with Produit_CheckedChanged.
                ID_Mode_Paiement = modepaiement.Id;
                if (string.IsNullOrWhiteSpace(Montant.Value) || (string.IsNullOrEmpty(Montant.Value)))
                {
                    MessageDialog.Show(MessageDialogStyle.OK, "Vous devez indiquer le montant à recharger!");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                double Montant_double = 0;
                if (!double.TryParse(Montant.Value.Replace(" ", ""), out Montant_double))
                {
                    MessageDialog.Show(MessageDialogStyle.OK, "Le montant saisi est incorrect.");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                if (Montant_double <= 0)
                {
                    MessageDialog.Show(MessageDialogStyle.OK, "Le montant saisi est incorrect.");
                    ((Button)s).IsEnabled = true;
                    return;
                }
                string Devise = Data.globalData.Devise;
                ((Button)s).IsEnabled = true;
                // Mode 5 confirms a server withdrawal through OKAction with a fee shown as 0. Any
                // other mode confirms through OKPaiementOrmo, which dials the payment code instead
                // of calling the server.
                if(ID_Mode_Paiement == 5)
                    MessageDialog.Show(MessageDialogStyle.YESNO, "Confirmation Paiement & fusion " +
                    $"@ {modepaiement.Libelle} & {FormatNumeroTelephone.FormatNumero(Numero_Telephone.Value.Replace(" ", ""))} @ Montant & {SeparateurMillier.Separateur(double.Parse(Montant.Value.Replace(" ", "")))} {Devise} @ Frais & {0} {Devise} ",true, OKAction, CancelAction, true);
                else
                    MessageDialog.Show(MessageDialogStyle.YESNO, $"Code : *144*6*479790*{SeparateurMillier.Separateur(double.Parse(Montant.Value.Replace(" ", "")))}# & fusion " +
                    $" @ {modepaiement.Libelle} & {FormatNumeroTelephone.FormatNumero(Numero_Telephone.Value.Replace(" ", ""))} @ Montant & {SeparateurMillier.Separateur(double.Parse(Montant.Value.Replace(" ", "")))} {Devise} ", true, OKPaiementOrmo, CancelAction, true);
            };
            CancelBtn.Clicked += async (s,e)=>
            {
                Data.PopUpIsOpen = false;
                // ConfigureAwait(false) means nothing after this await is guaranteed to run on the
                // UI thread.
                await Navigation.PopPopupAsync(true).ConfigureAwait(false);
            };
        }


        public static void Show(Action OkEndAction = null)
        {
            // PopUpIsOpen prevents stacking a second popup. Every exit path has to reset it:
            // cancel, confirmation cancel, OKAction and OKPaiementOrmo.
            if (!Data.PopUpIsOpen)
            {
                Data.PopUpIsOpen = true;
                var PopUp = new NouveauRetrait(OkEndAction);
                // A negative balance pre-fills the amount with its absolute value. For example a
                // balance of -1500 fills in "1500".
                if (Data.dataEvtetix.Solde < 0)
                {
                    PopUp.SoldeLabel.TextColor = Color.Red;
                    PopUp.Montant.Value = Math.Abs(Data.dataEvtetix.Solde).ToString();
                }
                Application.Current.MainPage.Navigation.PushPopupAsync(PopUp,true);
            }
        }

        public async void OKAction()
        {
            try
            {
                Data.PopUpIsOpen = false;
                DepotM model = new DepotM();
                model.ID_Client = Data.userData.ID_Client;
                // The amount and number are sent encrypted. Spaces are removed first so the server
                // receives digits only.
                model.Montant = Cryptage_Decryptage.Encrypt(Montant.Value.Replace(" ", ""));
                model.Numero = Cryptage_Decryptage.Encrypt(Numero_Telephone.Value.Replace(" ", ""));
                model.ID_Mode = (byte)ID_Mode_Paiement;
                Loader.Show();
                HttpResponseMessage response = await ApiCaller.Post("api/AppEvtetixSaveData/Retrait", model);
                Loader.Hide();
                if (response.IsSuccessStatusCode)
                {
                    // The last number used for this mode is remembered. Produit_CheckedChanged
                    // reads the same key to pre-fill the phone field.
                    Preferences.Set("Paiement_id_" + ID_Mode_Paiement.ToString(), Numero_Telephone.Value.Replace(" ", ""));
                    ItemElement item = JsonConvert.DeserializeObject<ItemElement>(await response.Content.ReadAsStringAsync());
                    // The amount is parsed as an int here, even though validation accepted any
                    // positive double. A decimal amount throws at this point, and the catch then
                    // shows "Echec Creation".
                    await Operation.SetEvtetix(ID_Mode_Paiement, int.Parse(Montant.Value.Replace(" ", "")), 
                        int.Parse(Montant.Value.Replace(" ", "")), Numero_Telephone.Value.Replace(" ", ""), item.ID_Element,
                        item.Message, "", 2, 0, DateTime.Now, DateTime.Now);
                    okendaction?.Invoke();
                    await Navigation.PopAllPopupAsync(true).ConfigureAwait(false);
                    
                }
                else
                {
                    // BadGateway, BadRequest and Unauthorized get fixed messages. Any other
                    // failure status shows the server's Message from the body.
                    if (response.StatusCode == HttpStatusCode.BadGateway)
                    {
                        MessageDialog.Show(MessageDialogStyle.OK, "Veuillez vérifier votre connexion!");
                        return;
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        MessageDialog.Show(MessageDialogStyle.OK, "Mauvaise requette!");
                        return;
                    }
                    else if (response.StatusCode == HttpStatusCode.Unauthorized)
                    {
                        MessageDialog.Show(MessageDialogStyle.OK, $"Accès interdit ");
                        return;
                    }
                    // The body is expected to deserialize to retour. A body that cannot be parsed
                    // ends up in the generic catch.
                    retour rslt = JsonConvert.DeserializeObject<retour>(await response.Content.ReadAsStringAsync());
                    MessageDialog.Show(MessageDialogStyle.OK, "Echec : " + rslt.Message);
                }              
            }
            catch (Exception)
            {
                MessageDialog.Show(MessageDialogStyle.OK, "Echec Creation ");
            }
        }

        public async void OKPaiementOrmo()
        {
            try
            {
                Data.PopUpIsOpen = false;
                // The amount is inserted raw into a USSD dial string. Only spaces are removed,
                // with no thousands formatting, unlike the confirmation text.
                Launcher.OpenAsync("tel:" + string.Format("*144*6*479790*{0}#", Montant.Value.Replace(" ", "")));
                okendaction?.Invoke();
                // PopAllPopupAsync also closes the confirmation dialog if it is still on the
                // stack.
                await Navigation.PopAllPopupAsync(true).ConfigureAwait(false);
            }
            catch (ArgumentNullException)
            {}
            catch (Exception)
            {}
        }

        public void CancelAction()
        {
            Data.PopUpIsOpen = false;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();  
            Numero_Telephone.SetFocus();
        }

        void Produit_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            RadioButton btn = sender as RadioButton;
            if (btn.IsChecked)
            {
                // The radio button's Value has to be an integer mode id, or int.Parse throws.
                ID_Mode_Paiement = int.Parse(btn.Value.ToString());
                if (Preferences.ContainsKey("Paiement_id_" + ID_Mode_Paiement.ToString()))
                {
                    string NumeroMemoire = Preferences.Get("Paiement_id_" + ID_Mode_Paiement.ToString(), "");
                    if (string.IsNullOrEmpty(NumeroMemoire) || string.IsNullOrWhiteSpace(NumeroMemoire))
                        Numero_Telephone.Value = "";
                    else
                        Numero_Telephone.Value = NumeroMemoire;
                }
                else Numero_Telephone.Value = "";
                // Only mode 5 uses the entry fields and the OK button. Other modes show only the
                // PaiementORMO panel.
                if (ID_Mode_Paiement == 5)
                {
                    OkBtn.IsVisible = true;
                    Montant.IsVisible = true;
                    Numero_Telephone.IsVisible = true;
                    PaiementORMO.IsVisible = false;
                }
                else
                {
                    OkBtn.IsVisible = false;
                    Montant.IsVisible = false;
                    Numero_Telephone.IsVisible = false;
                    PaiementORMO.IsVisible = true;
                }
            }
        }
    }
}
