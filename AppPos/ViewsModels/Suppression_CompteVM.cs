/*
 * Account deletion: the Supprimer command asks for confirmation. OKAction posts the client id and
 * the bound Motif to the server while a loader is shown. On success it stores a message in Data
 * and pushes the Login page. Failures are reported in a dialog, chosen by status code or, on
 * exceptions, a generic message.
 */
using System;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using AppPos.Models;
using AppPos.Service;
using AppPos.Views;
using AppPos.Views.Popup;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppPos.ViewsModels
{
    class Suppression_CompteVM : BaseVM
    {

        /// <summary>
        /// Created on first read of Supprimer and then reused, so every binding gets the same
        /// Command instance.
        /// </summary>
        Command supprimer;

        public ICommand Supprimer
        {
            get
            {
                if (supprimer == null)
                {
                    supprimer = new Command(PerformSupprimer);
                }

                return supprimer;
            }
        }

        private void PerformSupprimer()
        {
            // The request runs only if the user confirms, through OKAction; CancelAction does
            // nothing.
            MessageDialog.Show(MessageDialogType.Confirmation, "Confirmez vous cette suppression?", true, OKAction, CancelAction);
        }

        /// <summary>
        /// async void because it is passed to the dialog as a callback; every exception is caught
        /// inside it.
        /// </summary>
        public async void OKAction()
        {
            try
            {
                SuppressionItem suppressionItem = new SuppressionItem();

                suppressionItem.ID_Client = Data.userData.ID_Client;
                // Motif is whatever the view bound last; it may be null, and it is sent as is.
                suppressionItem.Motif = Motif;



                Loader.Show();
                HttpResponseMessage response = await ApiCaller.Post<SuppressionItem>(ApiRoutes.SuprimerClient, suppressionItem);
                // Hidden before the status check; an exception from the post hides it in the catch.
                Loader.Hide();


                if (response.IsSuccessStatusCode)
                {
                    // The flag and text are left in Data for a later screen to display, since this
                    // view model shows no success dialog itself.
                    Data.Display_Message = true;
                    Data.Message = "Votre compte a été suspendu avec succes.";

                    // The push is posted to the UI thread, because this continuation is not
                    // guaranteed to run there.
                    Device.BeginInvokeOnMainThread(async () =>
                    {
                        await AppInstance.MainPage.Navigation.PushAsync(new Login());

                    });

                }
                else if (response.StatusCode == HttpStatusCode.BadGateway)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                }
                else if (response.StatusCode == HttpStatusCode.Unauthorized)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Accès interdit ");
                }
                else
                {
                    // Other failures are expected to carry a Message_RetourM body, whose Message
                    // is shown after "Echec : ".
                    string result = await response.Content.ReadAsStringAsync();
                    var data = JsonConvert.DeserializeObject<Models.Message_RetourM>(result);
                    MessageDialog.Show(MessageDialogType.Warning, "Echec : " + data.Message);
                }
            }
            catch (Exception)
            {


                Loader.Hide();
                MessageDialog.Show(MessageDialogType.Warning, "Echec Creation. ");



            }
        }

        public void CancelAction()
        {

        }









        /// <summary>
        /// Public backing property for Motif; setting it directly raises no change notification.
        /// </summary>
        public string _Motif { get; set; }

        public string Motif
        {
            get { return _Motif; }
            set
            {
                _Motif = value;
                OnPropertyChanged("Motif");
            }
        }

        /// <summary>
        /// Request body for the delete route: the client id and the free-text reason.
        /// </summary>
        public class SuppressionItem
        {
            public int ID_Client { get; set; }
            public string Motif { get; set; }
        }
    }
}
