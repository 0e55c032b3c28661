/*
 * Code-behind for a Xamarin.Forms page whose content is defined in build-compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class A_Propos : ContentPage
    {
        public A_Propos()
        {
            // Builds the controls declared in the page's XAML.
            InitializeComponent();
        }
    }
}
