using AppPos.ViewsModels;
using Xamarin.CommunityToolkit.Extensions;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CUHistorique : ContentView
    {
        /// <summary>
        /// Two-way by default, so a change made through the setter also flows back to the bound
        /// source.
        /// </summary>
        public static readonly BindableProperty ID_PageProperty = BindableProperty.Create(nameof(ID_Page), typeof(int), typeof(CUHistorique), 0, BindingMode.TwoWay, propertyChanged: OnID_PageChanged);
        static void OnID_PageChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CUHistorique)bindable;
        }
        public int ID_Page
        {
            get => (int)GetValue(ID_PageProperty);
            set
            {
                SetValue(ID_PageProperty, value);
                OnPropertyChanged(nameof(ID_Page));
            }
        }

        public CUHistorique()
        {
            InitializeComponent();
        }
        private void Numero_Rechercher_TextChanged(object sender, TextChangedEventArgs e)
        {
            //Désactive le ItemTreshold le temps que la collection ne contienne aucun item
            listView.RemainingItemsThreshold = -1;
            // Only the list is emptied and refilled for the new number; the threshold is not
            // turned back on here, so paging stays off until the search box loses focus.
            vm.PerformOnSearchButtonPressedAsync();
        }
        private void Numero_Rechercher_Unfocused(object sender, FocusEventArgs e)
        {
            //Réactive l'ItemsTreshold lors du clear focus
            listView.RemainingItemsThreshold = 5;
        }
        public void Load_Data(int Page_Id)
        {
            //Désactive le ItemTreshold le temps que la collection ne contienne aucun item
            listView.RemainingItemsThreshold = -1;
            // The threshold must already be -1 before clearing, otherwise the emptied list would
            // count as having reached its end and ask for another page.
            vm.Clear();
            vm.Page_ID = Page_Id;
            // An empty list never reaches its threshold, so the first page is asked for here.
            vm.CmdRemainingItemsThresholdReachedCommand.Execute(null);
            //Réactive l'ItemsTreshold
            listView.RemainingItemsThreshold = 5;
        }
        /// <summary>
        /// Unlike Load_Data, this leaves the threshold at -1, so paging stays off until the search
        /// box loses focus again.
        /// </summary>
        public void Clear()
        {
            //Désactive le ItemTreshold le temps que la collection ne contienne aucun item
            listView.RemainingItemsThreshold = -1;
            vm.Clear();
        }
    }
}
