// Stand-in for Xamarin.CommunityToolkit's TabViewItem: one tab of a TabView, with its header
// (text, colours, badge) and its Content. It is a ContentView, so the content stays in the
// logical tree of the page (bindings, x:Name and DynamicResource work as usual).
using Xamarin.Forms;

namespace Xamarin.CommunityToolkit.UI.Views
{
    public class TabViewItem : ContentView
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(TabViewItem), string.Empty);

        public static readonly BindableProperty TextColorProperty =
            BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty TextColorSelectedProperty =
            BindableProperty.Create(nameof(TextColorSelected), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty FontSizeProperty =
            BindableProperty.Create(nameof(FontSize), typeof(double), typeof(TabViewItem), 14d);

        /// <summary>
        /// Text, badge, colours and FontSize are only stored: with no header drawn, nothing shows
        /// them, whereas the toolkit renders them in the tab strip.
        /// </summary>
        public static readonly BindableProperty BadgeTextProperty =
            BindableProperty.Create(nameof(BadgeText), typeof(string), typeof(TabViewItem), string.Empty);

        public static readonly BindableProperty BadgeTextColorProperty =
            BindableProperty.Create(nameof(BadgeTextColor), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty BadgeBackgroundColorProperty =
            BindableProperty.Create(nameof(BadgeBackgroundColor), typeof(Color), typeof(TabViewItem), Color.Default);

        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(TabViewItem), false);

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public Color TextColorSelected
        {
            get => (Color)GetValue(TextColorSelectedProperty);
            set => SetValue(TextColorSelectedProperty, value);
        }

        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public string BadgeText
        {
            get => (string)GetValue(BadgeTextProperty);
            set => SetValue(BadgeTextProperty, value);
        }

        public Color BadgeTextColor
        {
            get => (Color)GetValue(BadgeTextColorProperty);
            set => SetValue(BadgeTextColorProperty, value);
        }

        public Color BadgeBackgroundColor
        {
            get => (Color)GetValue(BadgeBackgroundColorProperty);
            set => SetValue(BadgeBackgroundColorProperty, value);
        }

        /// <summary>Set by the owning TabView; only the selected item is visible.</summary>
        public bool IsSelected
        {
            get => (bool)GetValue(IsSelectedProperty);
            set => SetValue(IsSelectedProperty, value);
        }
    }
}
