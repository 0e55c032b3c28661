/*
 * A reusable Xamarin.Forms field that shows a title label, an icon and a text entry, and exposes
 * them to a parent view as bindable properties. Each property's change callback copies its new
 * value onto the matching child control (Label, Icone or ValueText), so the parent drives the
 * visuals only through these properties. The entry's text is bound two-way to Value in the
 * constructor, so typing and setting Value from outside update each other. When IsSeparated is
 * true, the text is stripped to digits and reformatted by SeparateurMillier.Separateur, both as
 * the user types and when code assigns Value. Tapping toggles masking and swaps the glyph of
 * Icone1.
 */
using System.ComponentModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class CustomPassWord : ContentView
    {
        #region Bindable Properties (propiétés lié à la vue parent)
        #region Commun
        public static readonly BindableProperty IconeTextProperty =
            BindableProperty.Create("IconeText", typeof(string), typeof(CustomPassWord), string.Empty, propertyChanged: OnIconeChanged, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Calls ToString on the new value, so IconeText is expected to be non-null.
        /// </summary>
        static void OnIconeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomPassWord)bindable;
            control.Icone.Text = newValue.ToString();
        }

        public string IconeText
        {
            get => (string)GetValue(IconeTextProperty);
            set
            {
                SetValue(IconeTextProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty KeyboardValueProperty =
            BindableProperty.Create("KeyboardValue", typeof(Keyboard), typeof(CustomPassWord), Keyboard.Default, propertyChanged: OnKeyboardValueChanged, defaultBindingMode: BindingMode.TwoWay);

        static void OnKeyboardValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomPassWord)bindable;
            control.ValueText.Keyboard = (Keyboard)newValue;
        }

        public Keyboard KeyboardValue
        {
            get => (Keyboard)GetValue(KeyboardValueProperty);
            set
            {
                SetValue(KeyboardValueProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Two-way mode lets edits made in the entry flow back to a binding in the parent view.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create("Value", typeof(string), typeof(CustomPassWord), string.Empty, propertyChanged: OnValueChanged, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// A null value clears the entry instead of failing in ToString.
        /// </summary>
        static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                CustomPassWord control = (CustomPassWord)bindable;
                if (newValue != null)
                {
                    control.ValueText.Text = newValue.ToString();
                }
                else
                {
                    control.ValueText.Text = string.Empty;
                }
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        public string Value
        {
            get => (string)GetValue(ValueProperty);
            // Runs the value through ValueS before storing it. Bindings write the bindable
            // property directly rather than through this setter, so this formatting applies only
            // when code assigns Value.
            set => SetValue(ValueProperty, ValueS(value));
        }

        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create("IsPassword", typeof(bool), typeof(CustomPassWord), false, propertyChanged: OnIsPasswordChanged, defaultBindingMode: BindingMode.TwoWay);

        static void OnIsPasswordChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomPassWord)bindable;
            control.ValueText.IsPassword = (bool)newValue;
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set
            {
                SetValue(IsPasswordProperty, value);
                OnPropertyChanged();
            }
        }

        /// <summary>
        /// Has no change callback, so switching it does not reformat text already shown. The flag
        /// is read only on the next text change or Value assignment.
        /// </summary>
        public static readonly BindableProperty IsSeparatedProperty =
            BindableProperty.Create("IsSeparated", typeof(bool), typeof(CustomPassWord), false, defaultBindingMode: BindingMode.TwoWay);

        public bool IsSeparated
        {
            get => (bool)GetValue(IsSeparatedProperty);
            set
            {
                SetValue(IsSeparatedProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create("Placeholder", typeof(string), typeof(CustomPassWord), string.Empty, propertyChanged: OnPlaceholderChanged, defaultBindingMode: BindingMode.TwoWay);

        static void OnPlaceholderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomPassWord)bindable;
            // Calls ToString on the new value, so Placeholder is expected to be non-null.
            control.ValueText.Placeholder = newValue.ToString();
        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set
            {
                SetValue(PlaceholderProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(CustomPassWord), string.Empty, propertyChanged: OnTitleChanged, defaultBindingMode: BindingMode.TwoWay);

        static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomPassWord)bindable;
            control.Label.Text = newValue.ToString();
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
                OnPropertyChanged();
            }
        }

        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create("TitleColor", typeof(Color), typeof(CustomPassWord), Color.White, propertyChanged: OnTitleColorChanged, defaultBindingMode: BindingMode.TwoWay);

        static void OnTitleColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            var control = (CustomPassWord)bindable;
            control.Label.TextColor = (Color)newValue;
        }

        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set
            {
                SetValue(TitleColorProperty, value);
                OnPropertyChanged();
            }
        }

        #endregion


        #endregion
        public CustomPassWord()
        {
            InitializeComponent();
            // Binds the entry's Text to this control's Value in both directions. This is how typed
            // text reaches Value and, through the parent's binding, the view model.
            ValueText.SetBinding(Entry.TextProperty, new Binding { Path = "Value", Source = this, Mode = BindingMode.TwoWay });
        }

        /// <summary>
        /// Reformats the entry on each text change while IsSeparated is true. Commas, dots and
        /// spaces are removed, and the remaining digits are parsed and passed to Separateur.
        /// </summary>
        private void Value_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(IsSeparated)
            {
                long num = 0;
                // Example: "1,234 5" becomes "12345", which parses as 12345. "12a" or an empty
                // string fails TryParse and ends in the else branch that clears the entry.
                bool isNum = long.TryParse(ValueText.Text.Replace(",", "").Replace(".", "").Replace(" ", ""), out num);
                if (isNum)
                {
                    // The same stripping is done again here so long.Parse sees exactly the text
                    // that TryParse accepted.
                    if(!string.IsNullOrEmpty(ValueText.Text) && !string.IsNullOrWhiteSpace(ValueText.Text))
                        ValueText.Text = ViewsModels.SeparateurMillier.Separateur(long.Parse(ValueText.Text.Replace(",", "").Replace(".", "").Replace(" ", "")));
                    else
                        ValueText.Text = string.Empty;
                }
                else
                {
                    ValueText.Text = string.Empty;
                }
            }
            else
            {
                ValueText.Text = ValueText.Text;
            }
            
        }

        /// <summary>
        /// Applies the same stripping and formatting as the text-change handler to values assigned
        /// through the Value setter. Unlike that handler, it uses long.Parse without TryParse, so a
        /// value that is not all digits after stripping throws a FormatException. Null, empty or
        /// whitespace input returns an empty string.
        /// </summary>
        private string ValueS(string val)
        {
            if(IsSeparated)
            {
                if (!string.IsNullOrEmpty(val) && !string.IsNullOrWhiteSpace(val))
                    return ViewsModels.SeparateurMillier.Separateur(long.Parse(val.Replace(",", "").Replace(".", "").Replace(" ", "")));
                else
                    return string.Empty;
            }
            else
            {
                // Without separation, the value is stored unchanged, including null.
                return val;
            }
            
        }

        /// <summary>
        /// IsPassword is flipped first so that the test below reads the new state. Setting it also
        /// fires OnIsPasswordChanged, which masks or unmasks ValueText.
        /// </summary>
        private void TapGestureRecognizer_Tapped(object sender, System.EventArgs e)
        {
            IsPassword = !IsPassword;
            // Chooses between two icon-font glyphs depending on whether the text is now masked.
            if(IsPassword)
                Icone1.Text = "\ue8f5";
            else
                Icone1.Text = "\ue8f4";
        }
    }
}
