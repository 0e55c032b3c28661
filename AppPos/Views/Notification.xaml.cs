/*
 * Xamarin.Forms page with compiled XAML that refreshes vm each time it is shown.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Notification : ContentPage
    {
        public Notification()
        {
            InitializeComponent();

        }
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Runs on every appearance, not only at construction, so returning to the page
            // refreshes it again.
            vm.OnRefresh();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
        }
    }
}
