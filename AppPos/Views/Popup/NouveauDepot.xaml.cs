/*
 * Runs a popup for making a deposit from a phone number: the OK handler checks the number, amount
 * and access code, then shows a confirmation dialog; confirming runs OKAction, which starts
 * Enregistrer. Enregistrer sends the encrypted amount and number to the deposit API, records the
 * operation, runs the caller's callback and closes the popups. The number's first three digits
 * pick an operator from Data.Operateur_Plage_Numero, and that operator's deposit payment mode goes
 * into the static ID_Mode_Paiement that Enregistrer reads. The static Afficher flag lets Show open
 * one popup at a time; Cancel, CancelAction and Enregistrer clear it.
 */
using System;
using System.Linq;
using System.Threading.Tasks;

using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Extensions;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppPos.ViewsModels;
using AppPos.Service;
using Newtonsoft.Json.Linq;
using AppPos.Models;
using System.Net.Http;
using Newtonsoft.Json;

namespace AppPos.Views.Popup
{

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NouveauDepot : PopupPage
    {

        /// <summary>
        /// Static, so its value is shared by every instance. It is set by the OK checks from the
        /// matched deposit mode and by Produit_CheckedChanged, and read by Enregistrer as the mode
        /// id.
        /// </summary>
        public static int ID_Mode_Paiement;


        /// <summary>
        /// Show opens a popup only while this is false. The cancel button, CancelAction and the
        /// start of Enregistrer set it back to false.
        /// </summary>
        public static bool Afficher = false;
        /// <summary>
        /// Callback run after a successful deposit, before the popups are closed.
        /// </summary>
        private Action okendaction;
        public NouveauDepot(Action OkEndAction = null)
        {
           okendaction= OkEndAction;
            InitializeComponent();
            // Setup comes after InitializeComponent because it attaches handlers to OkBtn and
            // CancelBtn, which exist only after the XAML is loaded.
            Setup();
        }

        Button OKB;

        private void Setup()
        {

            // Tapping the background does not close the popup, so only the explicit paths reset
            // Afficher.
            base.CloseWhenBackgroundIsClicked = false;

            // The button is disabled while the checks run and re-enabled before every early return
            // and before the confirmation is shown.
            OkBtn.Clicked += (s, e) =>
            {

                ((Button)s).IsEnabled = false;

                if (string.IsNullOrWhiteSpace(Numero_Telephone.Value) || string.IsNullOrEmpty(Numero_Telephone.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le numéro à débiter!");
                    ((Button)s).IsEnabled = true;

                    return;
                }

              
                // Spaces are removed first, so "622 12 34 56" has 9 characters and passes. Letters
                // are not rejected here.
                if (Numero_Telephone.Value.Replace(" ", "").Length != 9)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le format du numero est incorrect!");


                    ((Button)s).IsEnabled = true;
                    return;
                }

                string NumeroTelephonePaiement = Numero_Telephone.Value.Replace(" ", "");

                // The operator prefix is the first three digits read as a number, so "622123456"
                // gives 622. A leading zero is dropped, so "012..." gives 12. Non-digit characters
                // leave 0, which matches no range.
                int.TryParse(NumeroTelephonePaiement.Substring(0, 3), out int intNumeroTelephoneDebiter);

                // The prefix must equal a range's Debut exactly; no range is tested as a span.
                if (Data.Operateur_Plage_Numero.Where(c => c.Debut== intNumeroTelephoneDebiter).Select(c=>c.ID_Operateur).Count()==0)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le numéro renseigné ne correspond à aucun mode de paiement.");
                   
                    ((Button)s).IsEnabled = true;
                    return;
                }

             // If several ranges share the same Debut, the first one's operator is used.
             var IDOPERATEUR=   Data.Operateur_Plage_Numero.Where(c => c.Debut == intNumeroTelephoneDebiter).Select(c => c.ID_Operateur).FirstOrDefault();

                // Only a payment mode flagged for deposits counts; an operator without one is refused.
                ModePaiement mODe = Data.ModePaiement.Where(c => c.ID_Operateur == IDOPERATEUR && c.Depot).FirstOrDefault();
                if (mODe == null)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le numéro renseigné ne correspond à aucun mode de paiement.");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                // This is set before the amount checks, so it keeps this value even if a later
                // check fails.
                ID_Mode_Paiement = mODe.Id;

                if (string.IsNullOrWhiteSpace(Montant.Value)|| string.IsNullOrEmpty(Montant.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le montant à recharger!");
                    ((Button)s).IsEnabled = true;

                    return;
                }
                double mnt = 0;
                // Spaces are removed so "10 000" parses as 10000. The parse uses the current
                // culture's decimal separator.
                if (!double.TryParse(Montant.Value.Replace(" ", ""), out mnt))
                {
                            MessageDialog.Show(MessageDialogType.Warning, "Le montant saisi est incorrect.");

                    ((Button)s).IsEnabled = true;
                    return;
                }

                // Zero and negative amounts are refused.
                if (mnt <= 0 )
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le montant saisi est incorrect.");
                    ((Button)s).IsEnabled = true;
                    return;
                }




                // The cast drops the fraction of the balance: with a balance of 5000.75 the limit
                // is 5000, so 5000.5 is refused.
                if (mnt > (int)Data.dataEvtetix.Solde)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous ne disposez pas de ce montant.");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                if (string.IsNullOrWhiteSpace(Code_Acces.Value)|| string.IsNullOrEmpty(Code_Acces.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer votre Code Acces!");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                // Both sides are lower-cased, so "AbC" matches a stored "abc".
                if (!Data.userData.Code_Access.ToLower().Equals(Code_Acces.Value.ToLower()))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous avez indiqué un code incorrect!");
                    ((Button)s).IsEnabled = true;
                    return;
                }

                

                string DEVISE = Data.globalData.Devise;


                ((Button)s).IsEnabled = true;



                // The format arguments are {0} the mode label, {1} the formatted number, {2} the
                // amount with thousands separators, {3} a fee fixed at 0 and {4} the currency.
                // Confirming calls OKAction and cancelling calls CancelAction.
                MessageDialog.Show(MessageDialogType.Confirmation, string.Format("Confirmation Paiement & fusion @ {0} & {1} @ Montant & {2} {4} @ Frais & {3} {4} ",mODe.Libelle,
                              FormatNumeroTelephone.FormatNumero(Numero_Telephone.Value.Replace(" ", "")),
                          SeparateurMillier.Separateur(double.Parse(Montant.Value.Replace(" ", ""))),0,DEVISE )
                          , true, OKAction, CancelAction, true);


            };


         


            // Clears the guard, then removes this popup from the popup stack.
            CancelBtn.Clicked += async (s, e) =>
            {
                Afficher = false;
                await Navigation.PopPopupAsync().ConfigureAwait(false);


            };

        }

        /// <summary>
        /// Static entry point. The push is not awaited, and Afficher is set before the popup
        /// exists, so a second call returns at once.
        /// </summary>
        public static void Show(Action OkEndAction = null)
        {
            if (!Afficher)
            {
                Afficher = true;
                var nouveaudepot = new NouveauDepot(OkEndAction);
                Application.Current.MainPage.Navigation.PushPopupAsync(nouveaudepot);
            }
        }
        /// <summary>
        /// Starts Enregistrer on a thread-pool task and returns without waiting for it.
        /// </summary>
        public async void OKAction()
        {

            Task.Run(async () =>
            {
                Enregistrer();
            });

        }


        public async void Enregistrer()
        {
            try
            {
                // The guard is cleared as soon as saving starts, whatever the outcome of the
                // request.
                Afficher = false;
                DepotM depot = new DepotM();
                depot.ID_Client = Data.userData.ID_Client;
                // Amount and number are sent encrypted and without spaces, in the same form that
                // was checked.
                depot.Montant = Cryptage_Decryptage.Encrypt(Montant.Value.Replace(" ",""));
                depot.Numero = Cryptage_Decryptage.Encrypt(Numero_Telephone.Value.Replace(" ", ""));
                // The byte cast keeps the low 8 bits in the default unchecked context, so an id of
                // 300 would become 44.
                depot.ID_Mode = (byte)ID_Mode_Paiement;



                Loader.Show();
                var response = await ApiCaller.Post<DepotM>(ApiRoutes.Depot, depot);
                Loader.Hide();

                // On success, the body is read as an ItemElement, and its ID_Element and Message
                // are passed to the recorded operation.
                if (response.IsSuccessStatusCode)
                {
                    var responseString = await response.Content.ReadAsStringAsync();
                    ItemElement jsonResult = JsonConvert.DeserializeObject<ItemElement>(responseString);
                    
                    // The amount is parsed as it was checked, then cut to a whole number. Amount and
                    // net amount are both recorded as the entered sum.
                    await Operation.SetEvtetix(ID_Mode_Paiement, (int)double.Parse(Montant.Value.Replace(" ","")),
                        (int)double.Parse(Montant.Value.Replace(" ","")), Numero_Telephone.Value.Replace(" ",""), jsonResult.ID_Element,
                        jsonResult.Message, "", 4, 0, DateTime.Now,DateTime.Now);
                    
                    
                   
                    if (okendaction != null)
                    {

                        okendaction?.Invoke();

                    }

                    // Closes every popup on the stack, this one included.
                    await Navigation.PopAllPopupAsync().ConfigureAwait(false);



                }
                else
                { 
                // 502 gives a fixed connection message. 400, 401 and any other failure show the
                // Message field of the Message_RetourM body.
                if (response.StatusCode == System.Net.HttpStatusCode.BadGateway)
                        {
                            MessageDialog.Show(MessageDialogType.Warning,"Veuillez vérifier votre connexion!");

                            return;
                        }
                   
                    else
                    if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
                    {
                        
                        var responseString = await response.Content.ReadAsStringAsync();

                        Models.Message_RetourM jsonResult = JsonConvert.DeserializeObject<Models.Message_RetourM>(responseString);

                        MessageDialog.Show(MessageDialogType.Warning, "Echec : " + jsonResult.Message );
                            return;

                    } else
                    if (response.StatusCode == System.Net.HttpStatusCode.Unauthorized)
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        Models.Message_RetourM jsonResult = JsonConvert.DeserializeObject<Models.Message_RetourM>(responseString);
                        

                        MessageDialog.Show(MessageDialogType.Warning,"Echec : " + jsonResult.Message);

                        return;


                    } else
                    {
                        var responseString = await response.Content.ReadAsStringAsync();
                        Models.Message_RetourM jsonResult = JsonConvert.DeserializeObject<Models.Message_RetourM>(responseString);


                        MessageDialog.Show(MessageDialogType.Warning, "Echec : " + jsonResult.Message);

                      

                        return;

                    }
                }

            }
            catch (Exception e )
            {
                // Any exception thrown in this method ends with a retry message.
                MessageDialog.Show(MessageDialogType.Warning,"Merci de reessayer dans quelque secondes. ");

            

            }

        }

        /// <summary>
        /// Runs when the confirmation is declined. It only clears the guard and does not close the
        /// popup itself.
        /// </summary>
        public void CancelAction()
        {
            Afficher = false;

        }

        /// <summary>
        /// A checked radio button's Value becomes the mode id. The number saved under
        /// "Paiement_id_" plus that id is loaded (mode 3 reads "Paiement_id_3"); a missing or blank
        /// entry empties the field.
        /// </summary>
        void Produit_CheckedChanged(System.Object sender, Xamarin.Forms.CheckedChangedEventArgs e)
        {
            var rb = sender as RadioButton;
            if (rb.IsChecked)
            {
                ID_Mode_Paiement = int.Parse(rb.Value.ToString());


                if (Preferences.ContainsKey("Paiement_id_" + ID_Mode_Paiement.ToString()))
                {
                    var NumeroMemoire = Preferences.Get("Paiement_id_" + ID_Mode_Paiement.ToString(), "");
                    if (string.IsNullOrEmpty(NumeroMemoire) || string.IsNullOrWhiteSpace(NumeroMemoire))
                    {
                        Numero_Telephone.Value = "";

                        return;
                    }


                    Numero_Telephone.Value = NumeroMemoire;


                }
                else
                {
                    Numero_Telephone.Value = "";
                }

            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
          
                // Focuses the number field, the first value the OK checks need.
                Numero_Telephone.SetFocus();

            return;
         
        }


    }
}
