/*
 * Code-behind for a Xamarin.Forms page whose layout is defined in XAML and compiled at build time.
 */
using AppPos.ViewsModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views {
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Suppression_Compte : ContentPage {
        public Suppression_Compte() {
            // Builds the controls declared in the XAML; without this call the page shows nothing.
            InitializeComponent();
        }
    }
}
