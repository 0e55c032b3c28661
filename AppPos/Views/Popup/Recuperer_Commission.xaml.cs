/*
 * A popup that lets the signed-in user withdraw part of their commission. It shows the current
 * commission, checks the entered amount and access code, asks for confirmation, then posts the
 * encrypted amount to the server. On success it decompresses the gzip JSON reply, stores the new
 * balance in the local cache, reloads Data and runs the caller's callback. The static Afficher
 * flag is set by Show and cleared on confirm, cancel or close, so a second instance is not pushed
 * while one is open.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using AppPos.Models;
using AppPos.Service;
using AppPos.ViewsModels;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Recuperer_Commission : PopupPage
    {
        /// <summary>
        /// Afficher is shared by all instances; okendaction is the constructor's callback, run only
        /// after a successful withdrawal.
        /// </summary>
        public static bool Afficher; Action okendaction;

        public Recuperer_Commission(Action OkEndAction = null)
        {
            okendaction = OkEndAction;
            InitializeComponent();
            // Setup reads LabelCommission, OkBtn, Montant and Code_Acces from the XAML, so it must
            // run after InitializeComponent.
            Setup();
        }

        void Setup()
        {
            // A background tap would close the popup without resetting Afficher, so closing goes
            // through the buttons only.
            CloseWhenBackgroundIsClicked = false;
            LabelCommission.Text = Data.dataEvtetix.STotal_Commission + " Gnf";
            // The button is disabled while validating and re-enabled on every exit path, including
            // just before the confirmation dialog.
            OkBtn.Clicked += (s, e) =>
            {
                ((Button) s).IsEnabled = false;
                // The checks run in this order: amount present, numeric, positive, not above
                // Total_Commission, access code present, access code matching. The first failure
                // shows a warning and stops.
                if (string.IsNullOrWhiteSpace(Montant.Value) || string.IsNullOrEmpty(Montant.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer le montant à recupérer!");
                    ((Button) s).IsEnabled = true;
                    return;
                }

                var montantRecupere = 0.00;
                // Spaces are stripped so grouped input such as "10 000" parses as 10000; parsing
                // uses the current culture.
                if (!double.TryParse(Montant.Value.Replace(" ", ""), out montantRecupere))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le montant saisi est incorrect.");
                    ((Button) s).IsEnabled = true;
                    return;
                }

                if (montantRecupere <= 0)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le montant saisi est incorrect.");
                    ((Button) s).IsEnabled = true;
                    return;
                }

           
                // An amount equal to the commission is allowed: with a total of 5000, 5000 passes
                // and 5001 is rejected.
                if (montantRecupere > Data.dataEvtetix.Total_Commission.Value)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Le montant saisi est supérieur à la commission.");
                    ((Button) s).IsEnabled = true;
                    return;
                }

                if (string.IsNullOrWhiteSpace(Code_Acces.Value) || string.IsNullOrEmpty(Code_Acces.Value))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous devez indiquer votre Code Acces!");
                    ((Button) s).IsEnabled = true;
                    return;
                }
                // Both sides are lowercased, so "AbC" matches a stored "abc".
                if (!Data.userData.Code_Access.ToLower().Equals(Code_Acces.Value.ToLower()))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Vous avez indiqué un code incorrect!");
                    ((Button) s).IsEnabled = true;
                    return;
                }


                ((Button) s).IsEnabled = true;
                // Accepting runs OKAction and refusing runs CancelAction; the popup stays open in
                // the meantime.
                MessageDialog.Show(MessageDialogType.Confirmation,
                        $"Confirmez vous la recupération de vos commissions? ", true, OKAction, CancelAction);

            };
            CancelBtn.Clicked += async (s, e) =>
            {
                Afficher = false;


                // Clearing Afficher before popping lets Show open a new instance later.
                await Navigation.PopPopupAsync().ConfigureAwait(false);
            };
        }

        
         public static void Show(Action OkEndAction = null)
        {
            // A call while a popup is already shown does nothing, and its callback is dropped.
            if (!Afficher)
            {
                Afficher = true;
                Application.Current.MainPage.Navigation.PushPopupAsync(new Recuperer_Commission(OkEndAction));
            }
        }
        
        //Ok action
        public async void OKAction()
        {
            try
            {
                // The flag is cleared once the user confirms, whatever the request's outcome.
                Afficher = false;
                var send = new GetEvtetixImput();

                send.ID_Client = Data.userData.ID_Client;
                // The amount sent is the text without spaces, encrypted, not the parsed double.
                send.Montant = Cryptage_Decryptage.Encrypt(Montant.Value.Replace(" ", ""));


                Loader.Show();
                var response =
                    await ApiCaller.Post<GetEvtetixImput>(
                        ApiRoutes.GetCommission, send);
                Loader.Hide();
                if (response.IsSuccessStatusCode)
                {
                    using (var responseStream = await response.Content.ReadAsStreamAsync())
                    {
                        // A successful reply body is expected to be gzip-compressed JSON; any
                        // exception while reading it lands in the catch below.
                        using (var gzip = new GZipStream(responseStream, CompressionMode.Decompress))
                        {
                            using (var reader = new StreamReader(gzip))
                            {
                                string json = await reader.ReadToEndAsync();

                                var result = JsonConvert.DeserializeObject<OutPuEvtetix>(json);

                                // The returned balance replaces the cached "DataEvtetix" entry, and
                                // InitEvtetixDataAsync reloads it so Data.dataEvtetix reflects the
                                // withdrawal.
                                await Akavache.BlobCache.LocalMachine.InsertObject("DataEvtetix",
                                    result.dataEvtetix);

                                await Data.InitEvtetixDataAsync();
                            }
                        }
                    }

                    // The callback runs after the cache and Data are refreshed, so it sees the new
                    // balance.
                    if (okendaction!=null)
                        okendaction?.Invoke();
                    // PopAllPopupAsync closes every open popup, this one included.
                    await Navigation.PopAllPopupAsync().ConfigureAwait(false);
                }
                else if (response.StatusCode == HttpStatusCode.BadGateway)
                {
                    MessageDialog.Show(MessageDialogType.Warning, $"Veuillez vérifier votre connexion!");
                }
                else if (response.StatusCode == HttpStatusCode.BadRequest)
                {
                    MessageDialog.Show(MessageDialogType.Warning, $"Mauvaise requette!");
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    MessageDialog.Show(MessageDialogType.Warning, $"Accès interdit ");
                }
                else
                {
                    // Other error codes are expected to carry a JSON body whose Message is shown
                    // to the user.
                    string responseString = await response.Content.ReadAsStringAsync();
                    var Retour = JsonConvert.DeserializeObject<Models.Message_RetourM>(responseString);
                    MessageDialog.Show(MessageDialogType.Warning, $"Echec : " + Retour.Message);
                }
            }
            catch (Exception)
            {
                MessageDialog.Show(MessageDialogType.Warning, $"Echec Creation ");
            }
        }

        public void CancelAction()
        {
            Afficher = false;
        }

    }
}
