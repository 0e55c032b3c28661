/*
 * Xamarin Forms page that calls vm's OnRefresh each time it comes on screen.
 */
using AppPos.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Promotion : ContentPage
    {
        public Promotion()
        {
            // Builds the page from its compiled XAML markup.
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not just the first, so returning to this page refreshes
            // again.
            vm.OnRefresh();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
