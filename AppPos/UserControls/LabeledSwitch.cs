/*
 * A horizontal row with a gray, width-filling text beside a switch; the text comes only from the
 * Detail bindable property. The switch takes its starting state from Data.LabeledSwitch once, at
 * construction. Each toggle writes the new value back to Data and to the local machine cache.
 */
using Akavache;
using AppPos.ViewsModels;
using Xamarin.Forms;

namespace AppPos.UserControls
{
    /// <summary>
    /// The automatic balance update setting: its explanation (Detail) beside a switch that shows
    /// Data.LabeledSwitch and stores each change under the cache key "LabeledSwitch".
    /// </summary>
    public class LabeledSwitch : ContentView
    {
        /// <summary>
        /// The default empty string raises no change callback, so the label stays blank until
        /// Detail is set.
        /// </summary>
        public static readonly BindableProperty DetailProperty = BindableProperty.Create(nameof(Detail), typeof(string), typeof(LabeledSwitch), string.Empty,
            propertyChanged: (bindable, oldValue, newValue) => ((LabeledSwitch)bindable).detail.Text = (string)newValue);

        readonly Label detail = new Label { FontSize = 12, TextColor = Color.Gray, HorizontalOptions = LayoutOptions.FillAndExpand, VerticalOptions = LayoutOptions.Center };

        public LabeledSwitch()
        {
            // Data.LabeledSwitch is read only here, so a later change to it made elsewhere does
            // not move this switch.
            var bouton = new Switch { IsToggled = Data.LabeledSwitch, VerticalOptions = LayoutOptions.Center };
            bouton.Toggled += (s, e) =>
            {
                // Data is updated first, so the rest of the app sees the new value at once, before
                // the cache write.
                Data.LabeledSwitch = e.Value;
                BlobCache.LocalMachine.InsertObject("LabeledSwitch", e.Value);
            };
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Children = { detail, bouton } };
        }

        public string Detail
        {
            get => (string)GetValue(DetailProperty);
            set => SetValue(DetailProperty, value);
        }
    }
}
