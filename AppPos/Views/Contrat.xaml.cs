/*
 * Page that points its ContratUrl control at a fixed URL when built, and pops itself off the
 * navigation stack when OK is clicked.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace AppPos.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Contrat : ContentPage
    {
        public Contrat()
        {
            InitializeComponent();

            // This runs after InitializeComponent, which creates ContratUrl.
            this.ContratUrl.Source = "https://pos.example/CONDITIONS%20G%C3%89N%C3%89RALES%20DES%20SERVICES%20DIGITAUX.htm";
        }
        private void OK_ClickedAsync(object sender, EventArgs e)
        {
            // Returns to the previous page.
            Navigation.PopAsync().ConfigureAwait(false);
        }
    }
}
