/*
 * Page whose only behaviour beyond building its XAML layout is calling Rechercher on vm whenever
 * it becomes visible.
 */
using AppPos.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Historique : ContentPage
    {
        public Historique()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Being async void, the page finishes appearing without waiting for Rechercher to
        /// complete.
        /// </summary>
        protected override async void OnAppearing()
        {
            base.OnAppearing();

            // This runs on every appearance, including when the user navigates back to this page.
            await vm.Rechercher();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
