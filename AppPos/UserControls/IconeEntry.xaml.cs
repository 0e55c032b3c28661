/*
 * Provides an input control that pairs an icon, a title label and a text entry, exposing each
 * setting as a bindable property whose change callback pushes the value into the matching child
 * view. The entry's text is two-way bound to Value, so both typing and outside bindings pass
 * through OnValueChanged. That callback reformats the text when IsSeparated is true, using
 * telephone grouping or SeparateurMillier.Separateur. It also picks the icon from the first three
 * digits by looking them up in Data.Operateur_Plage_Numero and then Data.Produit. Focus events
 * slide the label up and back when Title is empty. The statics keyvalue, IsSeparatedS and
 * _positions are shared by all instances and hold whatever the last writer put there.
 */
using AppPos.ViewsModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class IconeEntry : ContentView
    {
        public static Keyboard keyvalue;

        /// <summary>
        /// Only stores the string; the shown code sets Icone.Source from OnValueChanged, not from
        /// this property.
        /// </summary>
        public static readonly BindableProperty IconeSourceProperty =
            BindableProperty.Create(
            propertyName: "IconeSource",
            returnType: typeof(string),
            declaringType: typeof(IconeEntry),
            defaultValue: string.Empty,
            defaultBindingMode: BindingMode.TwoWay);

        private static void OnIconeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is IconeEntry control)
            {
                control.Icone.Source = newValue.ToString();
            }
        }

        public string IconeSource
        {
            get => (string)GetValue(IconeSourceProperty);
            set
            {
                SetValue(IconeSourceProperty, value);
                OnPropertyChanged(nameof(IconeSource));
            }
        }

        /// <summary>
        /// Defaults to Keyboard.Default, so the telephone grouping in OnValueChanged applies only
        /// once XAML or a binding sets Keyboard.Telephone.
        /// </summary>
        public static readonly BindableProperty KeyboardValueProperty =
            BindableProperty.Create(
            propertyName: "KeyboardValue",
            returnType: typeof(Keyboard),
            declaringType: typeof(IconeEntry),
            defaultValue: Keyboard.Default,
            propertyChanged: OnKeyboardValueChanged,
            defaultBindingMode: BindingMode.TwoWay);

        private static void OnKeyboardValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is IconeEntry control)
            {
                // Also kept statically, as the last keyboard set on any instance.
                keyvalue = (Keyboard)newValue;
                // Changes the on-screen keyboard of the inner entry, while OnValueChanged reads
                // KeyboardValue back to choose between telephone grouping and number formatting.
                control.ValueText.Keyboard = (Keyboard)newValue;
            }
        }

        public Keyboard KeyboardValue
        {
            get => (Keyboard)GetValue(KeyboardValueProperty);
            set
            {
                SetValue(KeyboardValueProperty, value);
                OnPropertyChanged(nameof(KeyboardValue));
            }
        }

        /// <summary>
        /// The constructor binds ValueText.Text to this property two-way, so every keystroke
        /// arrives here as a new Value and runs OnValueChanged.
        /// </summary>
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create(
            propertyName: "Value",
            returnType: typeof(string),
            declaringType: typeof(IconeEntry),
            defaultValue: string.Empty,
            propertyChanged: OnValueChanged,
            defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// Sets the displayed text first, then the icon, both from the same stripped digits; any
        /// exception stops the rest of the method and leaves whatever was already assigned.
        /// </summary>
        private static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
                if (bindable is IconeEntry control)
                {
                    if (newValue != null)
                    {
                        // Each IconeEntry formats by its own IsSeparated and KeyboardValue.
                        if (control.IsSeparated == true)
                        {
                            // Removes separators, brackets, signs, spaces and uppercase N, so "+33
                            // (6) 12-34" becomes "3361234" and text already formatted here strips
                            // back to bare digits.
                            var val = newValue.ToString().Replace(",", "").Replace(".", "").Replace(" ", "").Replace(";", "").Replace("(", "").Replace(")", "").Replace(";", "").Replace("*", "").Replace("/", "").Replace("N", "").Replace("#", "").Replace("+", "").Replace("-", "");
                            // Input made only of stripped characters becomes empty here, and the
                            // entry is cleared instead of formatted.
                            if (!string.IsNullOrEmpty(val) && !string.IsNullOrWhiteSpace(val))
                            {
                                if (control.KeyboardValue == Keyboard.Telephone)
                                {
                                    // For "771234567" this shows "771 23 45 67"; writing Text
                                    // flows back into Value through the binding, and that second
                                    // pass strips to the same digits and produces the same text,
                                    // so the update settles.
                                    control.ValueText.Text = TexteFormater(val);
                                }
                                else
                                {
                                    // double.Parse sees only what survived the stripping; a
                                    // leftover letter makes it throw, and the catch leaves the
                                    // entry showing what was typed, with the icon unchanged.
                                    control.ValueText.Text = SeparateurMillier.Separateur(double.Parse(val));
                                }
                            }
                            else
                            {
                                control.ValueText.Text = string.Empty;
                            }
                        }
                        else
                        {
                            // With IsSeparated false the text is shown exactly as given, with no
                            // stripping.
                            control.ValueText.Text = newValue.ToString();
                        }


                        // Stripped again regardless of IsSeparated, so the icon lookup runs for
                        // unformatted fields too.
                        string number = newValue.ToString().Replace(",", "").Replace(".", "").Replace(" ", "").Replace(";", "").Replace("(", "").Replace(")", "").Replace(";", "").Replace("*", "").Replace("/", "").Replace("N", "").Replace("#", "").Replace("+", "").Replace("-", "");
                        if (number.Length >= 3)
                        {
                            // The first three characters become the range key, for example
                            // "771234567" gives 771; a non-digit among them makes int.Parse throw
                            // into the catch.
                            int newDebut = int.Parse(number.Substring(0, 3));
                            // If no range matches, idOperateur is the default ID. Any exception from the
                            // lookup ends in the empty catch, and the icon keeps its previous
                            // source.
                            var idOperateur = Data.Operateur_Plage_Numero.Where(c => c.Debut == newDebut).Select(c => c.ID_Operateur).FirstOrDefault();
                            // When no product has that operator ID, FirstOrDefault returns null
                            // and reading p.Source ends in the catch.
                            var p = Data.Produit.Where(c => c.ID_Operateur == idOperateur).FirstOrDefault();
                            control.Icone.Source = p.Source;
                        }
                        else
                        {
                            // Fewer than three characters are too short for a range key, so the
                            // generic phone drawable is shown.
                            control.Icone.Source = "@drawable/outline_call_black_24";
                        }
                    }
                    else
                    {
                        // A null Value clears the text and resets the icon to the generic phone
                        // drawable.
                        control.ValueText.Text = string.Empty;
                        control.Icone.Source = "@drawable/outline_call_black_24";
                    }
                }
            }
            catch (Exception)
            {

            }
        }

        public string Value
        {
            get
            {
                // Copies this instance's IsSeparated into the shared static.
                IsSeparatedS = IsSeparated;
                return (string)GetValue(ValueProperty);
            }
            set => SetValue(ValueProperty, value);
        }

        /// <summary>
        /// Passed straight to the inner entry's IsPassword, hiding the typed characters when true.
        /// </summary>
        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create(
            propertyName: "IsPassword",
            returnType: typeof(bool),
            declaringType: typeof(IconeEntry),
            defaultValue: false,
            propertyChanged: OnIsPasswordChanged,
            defaultBindingMode: BindingMode.TwoWay);

        private static void OnIsPasswordChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is IconeEntry control)
            {
                control.ValueText.IsPassword = (bool)newValue;
            }
        }

        public bool IsPassword
        {
            get => (bool)GetValue(IsPasswordProperty);
            set
            {
                SetValue(IsPasswordProperty, value);
                OnPropertyChanged(nameof(IsPassword));
            }
        }

        /// <summary>
        /// Defaults to true, and the callback runs only when the value changes, so focus moves on a
        /// change to true; a change to false does not remove focus.
        /// </summary>
        public static readonly BindableProperty IsFocusProperty =
            BindableProperty.Create(
            propertyName: "IsFocus",
            returnType: typeof(bool),
            declaringType: typeof(IconeEntry),
            defaultValue: true,
            propertyChanged: OnIsFocusChanged,
            defaultBindingMode: BindingMode.TwoWay);

        private static void OnIsFocusChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is IconeEntry control)
            {
                if ((bool)newValue == true)
                {
                    control.ValueText.Focus();
                }

            }
        }

        public bool IsFocus
        {
            get => (bool)GetValue(IsFocusProperty);
            set
            {
                SetValue(IsFocusProperty, value);
                OnPropertyChanged(nameof(IsFocus));
            }
        }

        /// <summary>
        /// Has no change callback, so switching it does not reformat the current text; it takes
        /// effect on the next change of Value.
        /// </summary>
        public static readonly BindableProperty IsSeparatedProperty =
            BindableProperty.Create(
                    propertyName: "IsSeparated",
                    returnType: typeof(bool),
                    declaringType: typeof(IconeEntry),
                    defaultValue: true,
                    defaultBindingMode: BindingMode.TwoWay
            );

        public static bool IsSeparatedS;

        public bool IsSeparated
        {
            get => (bool)GetValue(IsSeparatedProperty);
            set => SetValue(IsSeparatedProperty, value);
        }

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create(
            propertyName: "Placeholder",
            returnType: typeof(string),
            declaringType: typeof(IconeEntry),
            defaultValue: string.Empty,
            propertyChanged: OnPlaceholderChanged,
            defaultBindingMode: BindingMode.TwoWay);

        private static void OnPlaceholderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is IconeEntry control)
            {
                // Copied to the inner entry's placeholder text.
                control.ValueText.Placeholder = newValue.ToString();
            }

        }

        public string Placeholder
        {
            get => (string)GetValue(PlaceholderProperty);
            set
            {
                SetValue(PlaceholderProperty, value);
                OnPropertyChanged(nameof(Placeholder));
            }
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create(
            propertyName: "Title",
            returnType: typeof(string),
            declaringType: typeof(IconeEntry),
            defaultValue: string.Empty,
            propertyChanged: OnTitleChanged,
            defaultBindingMode: BindingMode.TwoWay);

        private static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is IconeEntry control)
            {
                // The title is shown in the same Label that the focus animations move.
                control.Label.Text = newValue.ToString();
            }
        }

        public string Title
        {
            get => (string)GetValue(TitleProperty);
            set
            {
                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create(
            propertyName: "TitleColor",
            returnType: typeof(Color),
            declaringType: typeof(IconeEntry),
            defaultValue: Color.White,
            propertyChanged: OnTitleColorChanged,
            defaultBindingMode: BindingMode.TwoWay);

        private static void OnTitleColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            if (bindable is IconeEntry control)
            {
                control.Label.TextColor = (Color)newValue;
            }
        }

        public Color TitleColor
        {
            get => (Color)GetValue(TitleColorProperty);
            set
            {
                SetValue(TitleColorProperty, value);
                OnPropertyChanged(nameof(TitleColor));
            }
        }

        /// <summary>
        /// async void because it is an event handler; it only awaits the label animation.
        /// </summary>
        private async void TextBox_Focused(object sender, FocusEventArgs e)
        {
            await TranslateLabelToTitle();
        }

        private async void TextBox_Unfocused(object sender, FocusEventArgs e)
        {
            await TranslateLabelToPlaceHolder();
        }

        /// <summary>
        /// Moves the label only when Title is empty, lifting it by the distance from
        /// GetPlaceholderDistance.
        /// </summary>
        private async Task TranslateLabelToTitle()
        {
            if (string.IsNullOrEmpty(Title))
            {
                Label control = Label;

                double distance = GetPlaceholderDistance(control);
                await control.TranslateTo(0, -distance);
            }
        }

        /// <summary>
        /// Returns the label to its resting position with the same empty-Title check, undoing
        /// TranslateLabelToTitle.
        /// </summary>
        private async Task TranslateLabelToPlaceHolder()
        {
            if (string.IsNullOrEmpty(Title))
            {
                await Label.TranslateTo(0, 0);
            }
        }

        /// <summary>
        /// The label's height plus a gap of 0 on iOS and 5 elsewhere; a label 20 high moves up 25
        /// on Android and 20 on iOS.
        /// </summary>
        private double GetPlaceholderDistance(Label control)
        {
            double distance = 0;

            if (Device.RuntimePlatform == "iOS")
            {
                distance = 0;
            }
            else
            {
                distance = 5;
            }

            distance = control.Height + distance;

            return distance;
        }

        /// <summary>
        /// X marks a digit slot; every other character is a separator that SetPositions records by
        /// index.
        /// </summary>
        private static string Mask = "XXX XX XX XX";

        /// <summary>
        /// For "XXX XX XX XX" this yields spaces at 3, 6 and 9, the same map the constructor
        /// builds.
        /// </summary>
        private static void SetPositions()
        {
            Dictionary<int, char> positions = new Dictionary<int, char>();
            for (int i = 0; i < Mask.Length; i++)
            {
                if (Mask[i] != 'X')
                    positions.Add(i, Mask[i]);
            }

            _positions = positions;
        }

        private static IDictionary<int, char> _positions;
        /// <summary>
        /// Inserts each separator only where the text is long enough and the character is not
        /// already there, so "7712" becomes "771 2" and formatted text passes unchanged; keys must
        /// be visited in ascending order, since each insert shifts later characters.
        /// </summary>
        private static string TexteFormater(string text)
        {
            foreach (var pair in _positions)
            {
                if (text.Length >= (pair.Key + 1))
                {
                    string valChar = pair.Value.ToString();
                    if (text.Substring(pair.Key, 1) != valChar)
                        text = text.Insert(pair.Key, valChar);
                }
            }

            return text;
        }

        public IconeEntry()
        {
            // _positions is static, so each new instance rebuilds the shared map; it is filled
            // before InitializeComponent, ahead of any formatting.
            _positions = new Dictionary<int, char>();
            _positions.Add(3, ' ');
            _positions.Add(6, ' ');
            _positions.Add(9, ' ');
            InitializeComponent();
            // Must follow InitializeComponent, which creates ValueText; with this control as
            // source, the entry's text and Value update each other.
            ValueText.SetBinding(Entry.TextProperty, new Binding("Value", BindingMode.TwoWay, source: this));
        }

        public void SetFocus()
        {
            // Skips the call when the entry already has focus.
            if (!ValueText.IsFocused)
            {
                ValueText.Focus();
            }
        }
    }
}
