using AppPos.Models;
using AppPos.Resx;
using AppPos.ViewsModels;
using AppPos.Views.Popup;
using Microsoft.AspNet.SignalR.Client;
using Newtonsoft.Json;
using System;
using System.Threading.Tasks;
using Xamarin.Forms;
using AppPos.Services;
using System.Diagnostics;

namespace AppPos.Views
{
    public partial class Home : ContentPage
    {
        /// <summary>
        /// async void override: the framework does not await it, so the method returns to its
        /// caller at the first await and any exception escaping the try would go unobserved.
        /// </summary>
        protected async override void OnAppearing()
        {
            try
            {
                vm.Update_ViewAsync();
                vm.OnRefreshAsync();
                Data.PopUpIsOpen = false;
                vm.SetNVisibilitySolde();
                vm.SetNVisibilityCommission();
                // Only a strictly negative balance turns red. Zero counts as non-negative and
                // stays black.
                if (Data.dataEvtetix.Solde < 0)
                {
                    Lsolde.TextColor = Color.Red;
                }
                else
                {
                    Lsolde.TextColor = Color.Black;
                }
                if (Data.Display_Message && !string.IsNullOrEmpty(Data.Message) && !string.IsNullOrWhiteSpace(Data.Message))
                {
                    // The dialog waits 1.5 s after the page appears. The flag is cleared before it
                    // shows, so the message appears only once.
                    await Task.Delay(1500);
                    Data.Display_Message = false;
                    AppPos.Views.Popup.MessageDialog.Show(MessageDialog.TypeMessage.INFO, Data.Message);
                }
                base.OnAppearing();
            }
            catch (Exception ex)
            {
                Debug.WriteLine(ex.Message);
            }
        }        
    }
}
