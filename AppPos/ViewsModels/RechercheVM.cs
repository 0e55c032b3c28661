/*
 * Sale search screen: the searched number, with spaces removed, and the client id are posted to
 * the server. The gzip-compressed JSON reply replaces Historique. Each non-success status ends in
 * a warning dialog chosen by its code. Tapping a result toggles its IsVisible flag, and TappedItem
 * remembers the single open row.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using AppPos.Models;
using AppPos.Service;
using AppPos.Views;
using AppPos.Views.Popup;
using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace AppPos.ViewsModels
{
    /// <summary>
    /// Sale search: posts the client id and the searched number to the server and lists the
    /// matching sales, with one row expandable at a time.
    /// </summary>
    class RechercheVM : BaseVM
    {
        private bool isRefreshing;

        public List<ItemElementM> historique;


        /// <summary>
        /// Public backing field for Numero_Rechercher; writing it directly skips the change
        /// notification.
        /// </summary>
        public string _Numero_Rechercher;




        public RechercheVM()
        {
            // The lambda discards the Task from Rechercher, so the command returns at once while
            // the search runs.
            OnSearchButtonPressed = new Command(() => Rechercher());

            TapGestureCommand = new Command<object>(TappedGestureCommandMethod);



        }

        /// <summary>
        /// Example: tap A, and A opens; tap A again, and A closes and TappedItem becomes null; tap
        /// A then B, and A closes before B opens.
        /// </summary>
        void TappedGestureCommandMethod(object obj)
        {
            var data = obj as ItemElementM;

            // The previous row is closed first, so at most one row is open at a time.
            if (TappedItem != null && TappedItem.IsVisible) TappedItem.IsVisible = false;
            if (TappedItem == data) { TappedItem = null; return; }
            TappedItem = data;
            // Opens nothing if obj is not an ItemElementM, since data is then null.
            if (TappedItem != null) TappedItem.IsVisible = true;
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }

        public Command OnSearchButtonPressed { get; set; }
        public Command<object> TapGestureCommand { get; }


        public async Task Rechercher()
        {
            // A null or empty number does nothing: no request, no message, no refresh indicator.
            if (!string.IsNullOrEmpty(Numero_Rechercher))
            {
                try
                {

                    IsRefreshing = true;

                    GetEvtetixImput evtetixImput = new GetEvtetixImput();
                    List<ItemElementM> item = new List<ItemElementM>();

                    evtetixImput.ID_Client = Data.userData.ID_Client;
                    // Spaces are stripped before sending, so "07 12 34" is posted as "071234".
                    evtetixImput.Numero = Numero_Rechercher.Replace(" ", "");



                    HttpResponseMessage response = await ApiCaller.Post<GetEvtetixImput>(ApiRoutes.GetVenteByNumero, evtetixImput);

                    if (response.IsSuccessStatusCode)
                    {
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
                        using (var reader = new StreamReader(gzip))
                        {
                            string result = await reader.ReadToEndAsync();

                            // The result list is replaced as a whole, and the Historique setter
                            // notifies the view.
                            Historique = JsonConvert.DeserializeObject<List<ItemElementM>>(result);

                            if (Historique.Count == 0)
                            {
                                MessageDialog.Show(MessageDialogType.Warning, "Aucun resultat.");
                            }
                        }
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
                        // Any other status is expected to carry a Message_RetourM body, whose
                        // Message is shown after "Echec : ".
                        string result = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<Models.Message_RetourM>(result);
                        MessageDialog.Show(MessageDialogType.Warning, "Echec : " + data.Message);
                    }

                    // IsRefreshing is reset here on the normal path and in the catch when an
                    // exception is thrown, so the indicator stops either way.
                    IsRefreshing = false;
                }
                catch (Exception)
                {



                    IsRefreshing = false;
                    MessageDialog.Show(MessageDialogType.Warning, "Echec Creation. ");



                }

            }
        }




        public List<ItemElementM> Historique
        {
            get { return historique; }
            set
            {
                historique = value;
                OnPropertyChanged("Historique");
            }
        }

        /// <summary>
        /// The one expanded row, or null; it is kept only so the next tap can close it.
        /// </summary>
        public ItemElementM TappedItem { get; set; }

        public string Numero_Rechercher
        {
            get { return _Numero_Rechercher; }
            set
            {
                _Numero_Rechercher = value;
                OnPropertyChanged("Numero_Rechercher");
            }
        }



    }
}
