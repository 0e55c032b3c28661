/*
 * Code-behind for a page that reloads its control and refreshes its view model each time it
 * appears, then disposes that view model whenever it disappears.
 */
using AppPos.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class Retrait : ContentPage
	{
		public Retrait ()
		{
			InitializeComponent ();
		}

        protected override void OnAppearing()
        {
            base.OnAppearing();
            UCRetrait.Load_Data(2);
            vm.OnRefreshAsync();
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            vm.Dispose();
        }
    }
}
