using System;
using System.Globalization;
using AppPos.Helpers;
using AppPos.ViewsModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Home : ContentPage
    {
        public Home()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            // Reads the cached "Home" entry. When nothing is cached, the view model is not loaded.
            DataCash data = await Data._db.GetObject<DataCash>($"Home");
            if (data != null)
            {
                // The cast requires the page's BindingContext to be a HomeVM.
                vm = (HomeVM)BindingContext;
                // Summary, commands and functions load in this order, each awaited before the
                // next.
                await vm.LoadSummary(data.Summary);
                await vm.LoadCommands(data.Commands);
                await vm.LoadFunctions(data.Functions);
            }
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.Dispose();
            // Leaving the page marks popups as closed.
            Data.PopUpIsOpen = false;
        }

        private void CancelAction()
        {
            return;
        }

        private async void OKAction()
        {
            var market = "";
            var country = RegionInfo.CurrentRegion.Name.ToLower();
            if (Device.RuntimePlatform == "Android")
            {
                market = @"https://play.google.com/store/apps/details?id=APP_PACKAGE_ID";
            }

            // External mode opens the store page outside the app.
            await Browser.OpenAsync(market, BrowserLaunchMode.External);
        }
    }
}
