/*
 * Code-behind for a page whose button asks the platform launcher to open an app store page, and
 * shows an error dialog when the device cannot open it.
 */
using System;
using AppPos.Views.Popup;
using AppPos.ViewsModels;
using Xamarin.Essentials;
using Xamarin.Forms.Xaml;

namespace AppPos.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Mise_A_Jour {
        public Mise_A_Jour() {
            InitializeComponent();
        }
        async void Button_ClickedAsync(object sender,EventArgs e) {
 
            // TryOpenAsync returns false when nothing on the device can handle the address, so
            // only that case reaches the error dialog.
            if (await Launcher.TryOpenAsync (new Uri("https://play.google.com/store/apps/details?id=com.example.pos")) == false)
            {
            MessageDialog.Show (MessageDialogType.Error, "Votre appareil ne supporte pas cette fonctionnalité!");
            }
        }
    }
}
