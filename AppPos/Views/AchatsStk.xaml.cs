/*
 * A Xamarin.Forms page that reloads UCAchatStk and then refreshes vm each time it appears.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Xamarin.Forms.PancakeView;

using AppPos.ViewsModels;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AchatsStk : ContentPage
    {
		public AchatsStk()
        {
            InitializeComponent();
		}
		protected override void OnAppearing()
        {
			base.OnAppearing();
			// Putting this in OnAppearing rather than the constructor means returning to the page
			// also reloads it.
			UCAchatStk.Load_Data(1); 
			vm.OnRefreshAsync();
        }
		protected override void OnDisappearing()
		{
			base.OnDisappearing();
		}
    }
}
