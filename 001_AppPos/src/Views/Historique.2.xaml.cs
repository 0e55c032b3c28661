using AppPos.ViewsModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Historique : ContentPage
    {
        internal HistoriqueVM Vm { get; set; }
        public Historique()
        {
            InitializeComponent();
            // The page and the view model share one instance, so OnAppearing reloads the same
            // object the XAML bindings observe.
            BindingContext = Vm = new HistoriqueVM();
        }
        protected override async void OnAppearing()
        {
            base.OnAppearing();
            // This runs on every appearance, not just the first one, so returning to the page
            // fetches the history again.
            await Vm.Rechercher();
        }
    }
}
