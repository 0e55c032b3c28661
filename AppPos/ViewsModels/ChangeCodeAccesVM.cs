/*
 * Changes the user's access code. ChangeCodeAcces checks the inputs in order and stops with a
 * warning at the first failure: old code given, old code equal to Data.userData.Code_Access, new
 * code given, confirmation given, and new code equal to confirmation. It then posts a
 * ChangeCodeAccesM to ApiRoutes.ChangeCodeAcces and shows a message chosen by the response status.
 * The class raises no property-change notifications, so the bound fields are only read when the
 * command runs.
 */
using Akavache;
using AppPos.Models;
using AppPos.Service;
using Newtonsoft.Json;
using System;
using System.Reactive.Linq;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class ChangeCodeAccesVM
    {
        public string Code_Client { get; set; }
        public string Code_Client_Confirmer { get; set; }
        public string Ancient_Code_Client { get; set; }
        /// <summary>
        /// The expression body builds a new Command on every read of the property.
        /// </summary>
        public ICommand ChangeCodeAccesCmd => new Command(ChangeCodeAcces);


        private async void ChangeCodeAcces()
        {
            if (string.IsNullOrEmpty(Ancient_Code_Client) || string.IsNullOrWhiteSpace(Ancient_Code_Client))
            {
                Views.Popup.MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le Code d'acces.");
                return;
            }
            // The old code is compared ordinally and case-sensitively with the in-memory user data
            // before any network call.
            if (!Data.userData.Code_Access.Equals(Ancient_Code_Client))
            {
                Views.Popup.MessageDialog.Show(MessageDialogType.Warning, "Le code renseigné est incorect.");
                return;
            }
            if (string.IsNullOrEmpty(Code_Client) || string.IsNullOrWhiteSpace(Code_Client))
            {
                Views.Popup.MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le nouveau code d'acces.");
                return;
            }
            if (string.IsNullOrEmpty(Code_Client_Confirmer) || string.IsNullOrWhiteSpace(Code_Client_Confirmer))
            {
                Views.Popup.MessageDialog.Show(MessageDialogType.Warning, "Vous devez renseigner le Code d'acces confirmé.");
                return;
            }
            // Both new-code fields must match exactly, so 1234 and 1235 stop here.
            if (!Code_Client.Equals(Code_Client_Confirmer))
            {
                Views.Popup.MessageDialog.Show(MessageDialogType.Warning, "Le code d'acces et la confirmation sont differents.");
                return;
            }
            // The request carries the client ID, the old code, the new code and its confirmation.
            ChangeCodeAccesM changeCodeAcces = new ChangeCodeAccesM();
            changeCodeAcces.ID_Client = Data.userData.ID_Client;
            changeCodeAcces.Ancien_Code_Access = Ancient_Code_Client;
            changeCodeAcces.Confirmation_Nouveau_Code_Access = Code_Client_Confirmer;
            changeCodeAcces.Nouveau_Code_Access = Code_Client;

            var response = await ApiCaller.Post<ChangeCodeAccesM>(ApiRoutes.ChangeCodeAcces, changeCodeAcces);

            if (response.IsSuccessStatusCode)
            {
                // The code in secure storage, the cached UserData and the in-memory data are all updated
                // with the new code, so a later login uses it. InitUserDataAsync runs after the
                // cache write so it reads the updated record.
                await Xamarin.Essentials.SecureStorage.SetAsync("MotDePasse", Code_Client);
                var userDataJson = await response.Content.ReadAsStringAsync();

                UserData userData = await BlobCache.LocalMachine.GetObject<UserData>("UserData");
                userData.Code_Access = Code_Client;
                await BlobCache.LocalMachine.InsertObject("UserData", userData);

                await Data.InitUserDataAsync();

                Views.Popup.MessageDialog.Show(MessageDialogType.Success, "Modification éffectué avec succes");
            }
            else if(response.StatusCode == System.Net.HttpStatusCode.InternalServerError)
            {
                Views.Popup.MessageDialog.Show(MessageDialogType.Warning, "Erreur interne");
            }
            else if(response.StatusCode == System.Net.HttpStatusCode.BadGateway)
            {
                Views.Popup.MessageDialog.Show(MessageDialogType.Warning, "Veuillez vérifier votre connexion!");
            }
            // This is a separate if, but a 400 cannot match any branch above, so at most one
            // message is shown.
            if (response.StatusCode == System.Net.HttpStatusCode.BadRequest)
            {
                string error = await response.Content.ReadAsStringAsync();
                // A 400 body is read as a JSON string, which becomes the warning text.
                var Message = JsonConvert.DeserializeObject<string>(error);
                Views.Popup.MessageDialog.Show(MessageDialogType.Warning, Message);
            }
        }

    }
}
