/*
 * View model that deletes the current client's localisation with a reason. The Supprimer command
 * opens a confirmation dialog and hands it OKAction and CancelAction. OKAction builds a
 * SuppressionItem from the logged-in client id and the bound Motif, posts it, and reports the
 * outcome in a message dialog.
 */
using System;
using AppPos.Views.Popup;
using System.Net;
using System.Net.Http;
using Newtonsoft.Json;
using AppPos.Service;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    public class Supprimer_Client_LocalisationVM : BaseVM
    {
        Command supprimer;
        /// <summary>
        /// The command is created on first read and cached in the field, so bindings keep getting
        /// the same instance.
        /// </summary>
        public ICommand Supprimer =>
         supprimer ?? (supprimer = new Command(PerformSupprimer));
        void PerformSupprimer()
        {
            MessageDialog.Show(MessageDialogType.Confirmation, "Confirmez vous cette suppression? ", true, OKAction, CancelAction);

        }
        public async void OKAction()
        {
            try
            {
                SuppressionItem suppressionItem = new SuppressionItem();
                suppressionItem.ID_Client = Data.userData.ID_Client;
                suppressionItem.Motif = Motif;
                Loader.Show();
                // The loader is hidden again both after the await and in the catch block, so it
                // does not stay on screen when the post throws.
                var reponse = await ApiCaller.Post(ApiRoutes.SuprimerClientLocalisation, suppressionItem);
                Loader.Hide();
                if (reponse.IsSuccessStatusCode)
                {
                    MessageDialog.Show(MessageDialogType.Success, "Suppression effectué avec succes!");
                    
                }
                else
                {
                    // BadGateway and Unauthorized get fixed messages. Any other failure code is
                    // expected to carry a JSON body with a Message.
                    if (reponse.StatusCode == HttpStatusCode.BadGateway)
                        MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
                    else if (reponse.StatusCode == HttpStatusCode.Unauthorized)
                        MessageDialog.Show(MessageDialogType.Warning, "Accès interdit ");
                    else
                    {
                        // If the body is empty or does not parse, this line or the next throws,
                        // and the catch block shows its generic warning instead.
                        Models.Message_RetourM retour = JsonConvert.DeserializeObject<Models.Message_RetourM>(await reponse.Content.ReadAsStringAsync());
                        string msg = $"Echec : {retour.Message}";
                        MessageDialog.Show(MessageDialogType.Warning, msg);
                    }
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
        public string _Motif { get; set; }
        /// <summary>
        /// Only this setter raises PropertyChanged. Writing _Motif directly does not refresh the
        /// binding.
        /// </summary>
        public string Motif
        {
            get => _Motif;
            set
            {
                _Motif = value;
                OnPropertyChanged("Motif");
            }
        }
        public class SuppressionItem
        {
            public int ID_Client { get; set; }
            public string Motif { get; set; }
        }

    }
}
