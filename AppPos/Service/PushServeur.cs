/*
 * Keeps a SignalR hub connection to the push server for the logged-in client. Connect builds the
 * connection, registers handlers for the "NotifierClient" and "MiseAJourDonnee" messages, and
 * starts it. If starting fails, it falls back to Reconnect. Disconect and Reconnect both depend on
 * how many operations are still pending: the connection is stopped only when nothing is waiting
 * and Data.LabeledSwitch is off, and it is restarted only while something is waiting.
 */
using System;
using System.IO;
using System.IO.Compression;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using AppPos.ViewsModels;
using Xamarin.Forms;

namespace AppPos.Service
{
    public static class PushServeur
    {
        private static HubConnection connection;
        private static IHubProxy hub;
        public static async Task Connect()
        {
            
            // Each call builds a new connection and proxy, replacing the static fields that
            // IsConnected, Disconect and Reconnect read. The client ID travels in the query
            // string.
            connection = new HubConnection(Xamarin.Essentials.Preferences.Get("PushServeur.Url", "https://pos.posbackend.example/signalr"), string.Format("ID_Client={0}", ViewsModels.Data.userData.ID_Client));
            hub = connection.CreateHubProxy("EvtetixPosHub");
            hub.On<string>("NotifierClient", message => {

                // SignalR handlers run off the UI thread, so dialogs are shown through
                // BeginInvokeOnMainThread.
                Device.BeginInvokeOnMainThread(() =>
                {
                    Views.Popup.MessageDialog.Show(MessageDialogType.Warning, message);
                });
            });

            // The payload is a gzip-compressed UTF-8 JSON PushData: it is decompressed, read to
            // the end, and then deserialised.
            hub.On<byte[]>("MiseAJourDonnee", message =>
            {


                using (var stream = new MemoryStream(message))
                {
                    using (var outputStream = new MemoryStream())
                    {
                        using (var decompressedStream = new GZipStream(stream, CompressionMode.Decompress))
                        {
                            using (var textReader = new StreamReader(decompressedStream))
                            {
                                string Resultat = textReader.ReadToEnd();
                                var Retour = JsonConvert.DeserializeObject<PushData>(Resultat);

                                // Disconect is started without being awaited, so the dialog and
                                // Operation.Initialisation run while it is still checking the
                                // pending count.
                                Disconect();

                                if (Retour.DM)
                                {
                                    Device.BeginInvokeOnMainThread(() =>
                                    {
                                        Views.Popup.MessageDialog.Show(MessageDialogType.Confirmation, Retour.M);
                                    });
                                }

                                // The decoded update is handed to Operation.Initialisation whether
                                // or not a dialog was shown.
                                Models.Operation.Initialisation(Retour);
                             }
                        }
                    }
                }

            });

            connection.Closed += () => {
               
              
            };

            connection.Error += OnError;
            connection.StateChanged += OnStateChanged;
            connection.Reconnecting += () => {
                
               
            };

            connection.Reconnected += () => {
                
            };
            connection.ConnectionSlow += () => {
               

            };




            try
            {
                // Start runs only when the connection is not already connected. Any failure moves
                // on to the retry loop in Reconnect.
                if (!IsConnected)
                    await connection.Start();
            }
            catch (Exception ex)
            {
                // failed to connect
                await Reconnect();
            }

        }
        public static async Task Disconect()
        {
            try
            {

                bool Has_Element_En_Attente = (await Models.Operation.NB_Element_En_AttenteAsync(0)) > 0;

                // The connection stays open while operations are pending or while
                // Data.LabeledSwitch is set. Errors, including those from the pending-count query,
                // are ignored.
                if (IsConnected && !Has_Element_En_Attente && !ViewsModels.Data.LabeledSwitch)
                {
                    connection.Stop();
                }
            }
            catch (Exception ex)
            {

            }
        }
        private static void OnStateChanged(StateChange change)
        {

           
        }

        public static void SendToUser(string userName)
        {
            // Wait blocks the calling thread until the hub call completes.
            hub.Invoke("SendToUser", userName, "Hello from client!").Wait();
        }
        private static void OnError(Exception exception)
        {
           
        }
        public static async Task Reconnect()
        {
            // The loop exits after the first attempt that does not throw, whether it started the
            // connection or found nothing to do. Each failure waits 5 seconds and tries again,
            // with no limit.
            while (true)
            {
                
                try
                {

                    bool Has_Element_En_Attente = (await Models.Operation.NB_Element_En_AttenteAsync(0)) > 0;

                    // The connection is restarted only when it is down and at least one operation
                    // is waiting. With nothing pending, the method returns at once.
                    if (!IsConnected && Has_Element_En_Attente)
                    {

                        await connection.Start();
                      
                    }
                    return;
                }
                catch (Exception ex)
                {
                    await Task.Delay(5000);
                }
            }
        }
        public static bool IsConnected => connection != null && connection.State == ConnectionState.Connected;

    }
}
