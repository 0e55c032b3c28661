/*
 * A Xamarin.Forms page whose constructor only builds the layout declared in its XAML.
 */
using AppPos.ViewsModels;
using Xamarin.CommunityToolkit.Effects;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using AppPos.UserControls;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Modifier_Code_Access : ContentPage
    {
        public Modifier_Code_Access()
        {
            // Controls named in the XAML stay null until this call builds them.
            InitializeComponent();

        }
    }
}
