/*
 * Page that calls vm.GetClientByID each time it comes on screen, after the base appearing logic
 * runs.
 */
using AppPos.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Modifier_Infos_Personnel : ContentPage
    {
        public Modifier_Infos_Personnel()
        {
            InitializeComponent();
        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only the first, so returning to the page repeats the
            // call.
            vm.GetClientByID();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
	}
}
