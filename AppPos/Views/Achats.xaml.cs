using AppPos.Models;
using AppPos.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Achats : ContentPage
    {
        public Achats()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();

            // History reloads on every appearance so returning to the page shows current
            // purchases of the point-of-sale sale type.
            UCAchat.Load_Data((int)transactionstype.Achat);

            vm.OnRefreshAsync();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // The view model is released each time the page is hidden, so it must tolerate reuse
            // on the next appearance.
            vm.Dispose();
        }
    }
}
