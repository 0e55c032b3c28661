/*
 * Code-behind for a content view whose layout is compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageButton : ContentView
    {
        public ImageButton()
        {
            // Builds the view's elements from its markup.
            InitializeComponent();
        }
    }
}
