/*
 * Notification list view model. RefreshCommand starts LoadData on the thread pool. LoadData sets
 * IsRefreshing around a GET of the notifications and publishes the deserialized list through
 * Notification. Error statuses and exceptions are reported through MessageDialog.
 */
using AppPos.Models;
using AppPos.Service;
using AppPos.Views.Popup;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class NotificationVM : BaseVM
    {
        List<NotificationM> notification;
        bool isRefreshing;
        public NotificationVM()
        {
            // The command wraps OnRefresh, so a pull-to-refresh gesture starts a background
            // reload.
            RefreshCommand = new Command(() => { OnRefresh(); });
            Task.Run(() => { return SetNotifier(); });
        }

        public Command RefreshCommand { get; set; }

        public List<NotificationM> Notification
        {
            get => notification;
            set
            {
                notification = value;
                OnPropertyChanged("Notification");
            }
        }


        public bool IsRefreshing
        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        public void OnRefresh()
        {
            // The task is not awaited, so the command returns at once and LoadData finishes on its
            // own.
            Task.Run(LoadData);
        }


        public async Task LoadData()
        {
            IsRefreshing = true;
            // When ID_Client is 0, no request is made and IsRefreshing simply goes from true back
            // to false.
            if (Data.userData.ID_Client != 0)
            {
                try
                {
                    HttpResponseMessage responses = await ApiCaller.Get(ApiRoutes.GetNotification);
                    if (responses.IsSuccessStatusCode)
                    {
                        string result = await responses.Content.ReadAsStringAsync();
                        // Replaces the whole list at once, which raises a single PropertyChanged
                        // for Notification.
                        Notification = JsonConvert.DeserializeObject<List<NotificationM>>(result);
                    }
                    else if (responses.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Erreur interne");
                    }
                    else if (responses.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // As with login, the body of a BadRequest is a JSON-encoded string
                        // message.
                        string message = JsonConvert.DeserializeObject<string>(await responses.Content.ReadAsStringAsync());
                        MessageDialog.Show(MessageDialogType.Warning, message);
                    }
                    else
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Erreur!");
                    }
                }
                catch (Exception ee)
                {
                    // IsRefreshing is still reset after this catch, because the reset sits outside
                    // the try.
                    MessageDialog.Show(MessageDialogType.Warning, "Impossible de charger vos informations personnels.");
                }
            }

            IsRefreshing = false;
        }


        public async Task SetNotifier()
        {
        }
    }
}
