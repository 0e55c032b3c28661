/*
 * A login page that, on each appearance with a pending message, waits 1.5 seconds and then shows
 * that message in a success popup.
 */
using System.Threading.Tasks;
using AppPos.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Login : ContentPage
    {
        public Login()
        {
            InitializeComponent();
        }

        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // Registration and account deletion leave their message in Data; it is shown once.
            if (Data.Display_Message && !string.IsNullOrWhiteSpace(Data.Message))
            {
                await Task.Delay(1500);
                // The flag is cleared before the popup is shown; Data.Message itself is left as it
                // is.
                Data.Display_Message = false;
                Popup.MessageDialog.Show(MessageDialogType.Success, Data.Message);
            }
        }
    }
}
