/*
 * Code-behind for a Xamarin.Forms page whose layout is compiled from XAML and loaded at
 * construction.
 */
using AppPos.ViewsModels;
using AppPos.UserControls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Parametres : ContentPage
    {
        public Parametres()
        {
            // Builds the controls declared in the XAML; without this call the page shows no
            // content.
            InitializeComponent();
        }
    }
}
