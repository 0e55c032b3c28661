/*
 * Keeps NewBtnIsEnabled equal to the Contrat check box state, starting false so it stays off until
 * the box is checked.
 */
namespace AppPos.Views {
    using System;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;
    
    
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Nouveau : Xamarin.Forms.ContentPage {
        
        public Nouveau() {
            this.InitializeComponent();
            vm.NewBtnIsEnabled = false;
        }
        
        private void Contrat_CheckedChanged(object sender, System.EventArgs e)
        {
            // Unchecking the box sets the flag back to false.
            vm.NewBtnIsEnabled = Contrat.IsChecked; 
        }
    }
}
