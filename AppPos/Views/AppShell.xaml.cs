using AppPos.ViewsModels;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class AppShell : Shell
	{
        public AppShell()
        {
            try
            {
                // Maps the route name "Home" to the Home page type, so Shell navigation to "Home"
                // creates that page.
                Routing.RegisterRoute("Home", typeof(Home));
                // Builds the shell from its compiled XAML markup.
                InitializeComponent();
            }
            catch (Exception ex)
            {
            }
        }
    }
}
