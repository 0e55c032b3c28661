/*
 * Builds a contact page that fills three labels from the shared globalData values, then uses its
 * tap handlers to dial one of the two stored phone numbers or open a chat group or profile link in
 * whatever app the device uses for it. InitializeComponent has to run before the labels are set,
 * because the named controls exist only after it. Each handler catches every exception from
 * dialing or launching, so a failed tap never reaches the UI thread.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppPos.Views.Popup;
using AppPos.ViewsModels;
using static AppPos.ViewsModels.Data;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Essentials;
namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NousContacter : ContentPage
    {
        public NousContacter()
        {
            // Creates the XAML controls; without this call the three label assignments below would
            // hit null fields.
            InitializeComponent();
            WhatSapp.Text = globalData.Whatsapp;
            Contact_Mtn.Text = globalData.Contact_Mtn;
            Contact_Orange.Text = globalData.Contact_Orange;
        }

        private void CallContact_Mtn(object sender, EventArgs e)
        {
            try
            {
                // The number is read from globalData at tap time, so if it changes after
                // construction, the new number is dialed while the label still shows the old one.
                PhoneDialer.Open(globalData.Contact_Mtn);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }
        private void CallContact_Orange(object sender, EventArgs e)
        {
            try
            {
                // Uses the same read-at-tap-time pattern as the other call handler.
                PhoneDialer.Open(globalData.Contact_Orange);
            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }

        private async void Contact_Whatsapp(object sender, EventArgs e)
        {
            try
            {
                // TryOpenAsync returns false when no app can handle the link, so that case shows
                // the warning instead of throwing.
                if (!await Launcher.TryOpenAsync(new Uri($"https://chat.whatsapp.com/EXAMPLEGROUPCODE")))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Votre appareil ne supporte pas cette fonctionnalité!");
                }
            }
            catch (ArgumentNullException anEx)
            {
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }

        private async void Contact_Facebook(object sender, EventArgs e)
        {
            try
            {
                // Follows the same launch-then-warn pattern as the chat link; only the URI
                // differs.
                if (!await Launcher.TryOpenAsync(new Uri($"https://www.facebook.com/profile.php?id=PLACEHOLDER_PROFILE_ID")))
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Votre appareil ne supporte pas cette fonctionnalité!");
                }
            }
            catch (ArgumentNullException anEx)
            {
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }
        }
    }
}
