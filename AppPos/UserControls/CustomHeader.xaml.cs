/*
 * Reusable Xamarin.Forms content view whose layout is defined in compiled XAML.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.UserControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class CustomHeader : ContentView
	{
		public CustomHeader()
		{
			// Builds the XAML-declared child elements.
			InitializeComponent();
		}
	}
}
