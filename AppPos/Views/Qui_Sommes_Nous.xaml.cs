/*
 * Code-behind for a Xamarin.Forms page whose whole layout comes from its compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Qui_Sommes_Nous : ContentPage
    {
        public Qui_Sommes_Nous()
        {
            // Builds the XAML-declared content; without this call the page stays empty.
            InitializeComponent();
        }
    }
}
