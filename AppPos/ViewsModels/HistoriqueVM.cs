/*
 * Loads a user's history from the server into a bound list and lets the user expand one entry at a
 * time. Rechercher posts the client ID to the history route, gunzips and deserializes a successful
 * body into Historique, and turns BadGateway, Unauthorized and other failures into warning
 * dialogs. IsRefreshing is set true before the call and false afterwards on every path.
 * TappedGestureCommandMethod keeps TappedItem as the one entry it has made visible, so tapping the
 * open entry closes it and tapping another entry swaps them.
 */
using AppPos.Models;
using AppPos.Service;
using AppPos.ViewsModels;
using AppPos.Views.Popup;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Net;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class HistoriqueVM : BaseVM
    {
        #region proprietes

        bool isRefreshing;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value has not changed.
        /// </summary>
        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
            }
        }

        public List<ItemElementM> historique;
        /// <summary>
        /// The list is replaced as a whole; because List&lt;T&gt; sends no change events, adding to
        /// or removing from it would not update the view.
        /// </summary>
        public List<ItemElementM> Historique
        {
            get => historique;
            set
            {
                historique = value;
                OnPropertyChanged(nameof(Historique));
            }
        }

        #endregion

        #region commande
        public Command<object> TapGestureCommand { get; }

        #endregion

        public HistoriqueVM()
        {
            // The bound gesture passes the tapped object as the command parameter.
            TapGestureCommand = new Command<object>(TappedGestureCommandMethod);
        }

        /// <summary>
        /// The entry this view model last made visible, or null when none is open.
        /// </summary>
        public ItemElementM TappedItem { get; set; }

        /// <summary>
        /// Gérer le clique sur un element
        /// </summary>
        /// <param name="obj"></param>
        void TappedGestureCommandMethod(object obj)
        {
            // A tap on something that is not an ItemElementM leaves leObjet null; it only closes
            // the open item.
            ItemElementM leObjet = obj as ItemElementM;

            // Example: with nothing open, tapping A shows A; tapping A again hides it and clears
            // TappedItem; tapping B while A is open hides A and shows B.
            if (TappedItem != null)
            {
                if (TappedItem.IsVisible == true)
                {
                    TappedItem.IsVisible = false;
                }
            }

            // Also true when both are null, for a tap on a non-item with nothing open, which then
            // just returns.
            if (TappedItem == leObjet)
            {
                TappedItem = null;
                return;
            }

            TappedItem = leObjet;
            if (TappedItem != null) TappedItem.IsVisible = true;
        }

        /// <summary>
        /// Permet de reccuperer l'historique d'un utilisateur depuis le serveur
        /// </summary>
        public async Task Rechercher()
        {
            try
            {
                IsRefreshing = true;
                GetEvtetixImput leData = new GetEvtetixImput();

                // The request carries only the client ID; Element is sent as null.
                leData.ID_Client = Data.userData.ID_Client;
                leData.Element = null;

                var reponse = await ApiCaller.Post(ApiRoutes.GetHistorique, leData);

                #region recuperation
                if (reponse.IsSuccessStatusCode)
                {
                    // The body is read through GZipStream, so a successful response must be gzip
                    // data; anything else throws into the catch below.
                    using (Stream stream = await reponse.Content.ReadAsStreamAsync())
                    using (var gzipStream = new GZipStream(stream, CompressionMode.Decompress))
                    using (StreamReader reader = new StreamReader(gzipStream))
                    {
                        string responseBody = await reader.ReadToEndAsync();

                        // An empty JSON array still replaces the list, so the view clears before
                        // the warning is shown.
                        Historique = JsonConvert.DeserializeObject<List<ItemElementM>>(responseBody);
                        if (Historique.Count == 0)
                        {
                            MessageDialog.Show(MessageDialogType.Warning, "Aucun resultat.");
                        }
                    }
                }
                #endregion

                #region mauvaise connexion
                else if (reponse.StatusCode == HttpStatusCode.BadGateway)
                {
                    // BadGateway is reported as a connectivity problem rather than a server error.
                    MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                }
                #endregion

                #region mauvaises clé d'autorisation

                // erreur de confiquration des clé d'autorisation
                else if (reponse.StatusCode == HttpStatusCode.Unauthorized)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Accès interdit ");
                }
                #endregion

                else
                {
                    // Any other status is expected to carry a JSON Message_RetourM whose Message
                    // is appended to the warning.
                    string msg = await reponse.Content.ReadAsStringAsync();
                    Models.Message_RetourM response = JsonConvert.DeserializeObject<Models.Message_RetourM>(msg);
                    MessageDialog.Show(MessageDialogType.Warning, "Echec : " + response.Message);
                }

                IsRefreshing = false;

            }
            catch (Exception err)
            {
                // The same reset is repeated here because an exception skips the one above.
                IsRefreshing = false;
                MessageDialog.Show(MessageDialogType.Warning, "Echec Creation. ");
            }
        }

    }
}
