/*
 * Code-behind for a Xamarin.Forms content page whose XAML layout is compiled at build time.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Recherche : ContentPage
    {
        public Recherche()
        {
            
            // Elements named in the XAML stay null until this call builds them.
            InitializeComponent();
        }


    }
}
