/*
 * Displays a XAML-defined page whose button handler ends the running app by killing its own
 * process.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
    using System.Diagnostics;

    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Pas_De_Connexion : ContentPage
    {
        public Pas_De_Connexion()
        {
            InitializeComponent();
        }

        void Button_Clicked(object sender, EventArgs e)
        {
            // Kill ends the process immediately, skipping normal app shutdown.
            Process.GetCurrentProcess().Kill();
        }
    }
}
