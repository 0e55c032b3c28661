/*
 * Backs a XAML-defined resource dictionary, compiled at build time, whose entries load on
 * construction.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Themes
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class DarkTheme : ResourceDictionary
    {
        public DarkTheme()
        {
            // Without this call the dictionary holds none of its markup-defined resources.
            InitializeComponent();
        }
    }
}
