/*
 * Each time this page appears, it loads UCCanal's data and refreshes vm, and it disposes vm each
 * time it disappears.
 */
using AppPos.ViewsModels;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;


namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Canal : ContentPage
    {
        public Canal()
        {
            InitializeComponent();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UCCanal.Load_Data(5);//CANAL+
            vm.OnRefreshAsync();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Runs on every disappearance, so it pairs with the refresh in OnAppearing.
            vm.Dispose();
        }
    }
}
