/*
 * Shows and hides one shared loading popup over the app's main page. A static flag lets Show and
 * Hide be called from anywhere without stacking duplicate loaders.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views.Popup
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Loader : PopupPage
    {
        /// <summary>
        /// True from a Show until the next Hide. A repeated Show while it is true does nothing, and
        /// a Hide while it is false pops nothing.
        /// </summary>
        public static bool Statut;
        public Loader()
        {
            InitializeComponent();
        }
        public static void Show()
        {
            if (!Statut)
            {
                Statut = true;
                Loader PopupLoader = new Loader();
                Application.Current.MainPage.Navigation.PushPopupAsync(PopupLoader); // Affiche la popup
            }
        }

        public static void Hide()
        {
            if (Statut)
            {
                Statut = false;
                Application.Current.MainPage.Navigation.PopPopupAsync(); // Cache la popup
            }
        }
    }
}
