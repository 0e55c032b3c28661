/*
 * Xamarin.Forms page code-behind: on every appearance it calls UCDepot.Load_Data and
 * vm.OnRefreshAsync, and on disappearing it calls vm.Dispose.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using AppPos.ViewsModels;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Depots : ContentPage
    {
        public Depots()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs each time the page becomes visible, not only on first display, so both calls
        /// repeat.
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            UCDepot.Load_Data(4);
            vm.OnRefreshAsync();
        }

        protected override void OnDisappearing() 
        {
            base.OnDisappearing();
            vm.Dispose();
        }
    }
}
