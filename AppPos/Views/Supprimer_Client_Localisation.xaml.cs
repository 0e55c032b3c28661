/*
 * Code-behind for a page that only builds its compiled XAML layout in the constructor and adds no
 * behaviour of its own.
 */
using AppPos.ViewsModels;
using AppPos.Views.Popup;
using Rg.Plugins.Popup.Extensions;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Supprimer_Client_Localisation : ContentPage
    {
        public Supprimer_Client_Localisation()
        {
            InitializeComponent();
        }
    }
}
