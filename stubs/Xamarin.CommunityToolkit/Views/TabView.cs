// Stand-in for Xamarin.CommunityToolkit's TabView: a tab strip over the content of the selected
// TabViewItem. Nothing is drawn here: the items live in an inner Grid (the Content), so they and
// their contents stay in the logical tree of the page; SelectedIndex picks the visible one.
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    [ContentProperty(nameof(TabItems))]
    public class TabView : ContentView
    {
        public static readonly BindableProperty TabStripHeightProperty =
            BindableProperty.Create(nameof(TabStripHeight), typeof(double), typeof(TabView), 48d);

        public static readonly BindableProperty TabStripPlacementProperty =
            BindableProperty.Create(nameof(TabStripPlacement), typeof(TabStripPlacement), typeof(TabView), TabStripPlacement.Top);

        public static readonly BindableProperty TabStripBackgroundColorProperty =
            BindableProperty.Create(nameof(TabStripBackgroundColor), typeof(Color), typeof(TabView), Color.Default);

        public static readonly BindableProperty TabIndicatorColorProperty =
            BindableProperty.Create(nameof(TabIndicatorColor), typeof(Color), typeof(TabView), Color.Default);

        public static readonly BindableProperty TabContentBackgroundColorProperty =
            BindableProperty.Create(nameof(TabContentBackgroundColor), typeof(Color), typeof(TabView), Color.Default);

        public static readonly BindableProperty SelectedIndexProperty =
            BindableProperty.Create(nameof(SelectedIndex), typeof(int), typeof(TabView), 0,
                propertyChanged: (bindable, oldValue, newValue) => ((TabView)bindable).UpdateSelection());

        /// <summary>
        /// Items are stacked in this one Grid cell and no strip is built, so TabStripHeight,
        /// TabStripPlacement and the colour properties change nothing on screen, whereas the
        /// toolkit uses them to draw the tab strip.
        /// </summary>
        private readonly Grid host = new Grid();

        public TabView()
        {
            TabItems = new ObservableCollection<TabViewItem>();
            TabItems.CollectionChanged += OnTabItemsChanged;
            Content = host;
        }

        public ObservableCollection<TabViewItem> TabItems { get; }

        public double TabStripHeight
        {
            get => (double)GetValue(TabStripHeightProperty);
            set => SetValue(TabStripHeightProperty, value);
        }

        public TabStripPlacement TabStripPlacement
        {
            get => (TabStripPlacement)GetValue(TabStripPlacementProperty);
            set => SetValue(TabStripPlacementProperty, value);
        }

        public Color TabStripBackgroundColor
        {
            get => (Color)GetValue(TabStripBackgroundColorProperty);
            set => SetValue(TabStripBackgroundColorProperty, value);
        }

        public Color TabIndicatorColor
        {
            get => (Color)GetValue(TabIndicatorColorProperty);
            set => SetValue(TabIndicatorColorProperty, value);
        }

        public Color TabContentBackgroundColor
        {
            get => (Color)GetValue(TabContentBackgroundColorProperty);
            set => SetValue(TabContentBackgroundColorProperty, value);
        }

        public int SelectedIndex
        {
            get => (int)GetValue(SelectedIndexProperty);
            set => SetValue(SelectedIndexProperty, value);
        }

        private void OnTabItemsChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.Action == NotifyCollectionChangedAction.Add && e.NewStartingIndex == host.Children.Count)
            {
                foreach (TabViewItem item in e.NewItems)
                {
                    host.Children.Add(item);
                }
            }
            else
            {
                host.Children.Clear();
                foreach (var item in TabItems)
                {
                    host.Children.Add(item);
                }
            }
            UpdateSelection();
        }

        /// <summary>
        /// Only IsSelected and IsVisible change here; no SelectionChanged event is raised, unlike
        /// the toolkit's TabView.
        /// </summary>
        private void UpdateSelection()
        {
            for (var i = 0; i < TabItems.Count; i++)
            {
                TabItems[i].IsSelected = i == SelectedIndex;
                TabItems[i].IsVisible = i == SelectedIndex;
            }
        }
    }
}
