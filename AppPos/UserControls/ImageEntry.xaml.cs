/*
 * A Xamarin.Forms view that combines a title label, an icon label and a text entry, and exposes
 * bindable properties whose change callbacks copy each value onto the matching inner control. The
 * constructor binds the entry's Text two-way to Value, so typed text flows into Value and back
 * through OnValueChanged. When IsSeparated is true, that callback strips punctuation and reformats
 * the text: telephone keyboards get space-grouped digits, and other keyboards get the result of
 * SeparateurMillier.Separateur. KeyboardValue also sets the entry's maximum length. The static
 * fields are shared by every instance.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ImageEntry : ContentView
    {
        public static Keyboard keyvalue;

        /// <summary>
        /// Defaults to an empty string and binds two-way; OnIconeChanged copies each new value into
        /// the Icone label's text.
        /// </summary>
        public static readonly BindableProperty IconeTextProperty =
            BindableProperty.Create("IconeText", typeof(string), typeof(ImageEntry), string.Empty, BindingMode.TwoWay, null, OnIconeChanged);
       

        public string IconeText
        {
            get { return (string)GetValue(IconeTextProperty); }
            set
            {
                SetValue(IconeTextProperty, value);
                OnPropertyChanged(nameof(IconeText));
            }
        }

        static void OnIconeChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ImageEntry imageEntry = bindable as ImageEntry;
            imageEntry.Icone.Text = newValue.ToString();
        }
        public static readonly BindableProperty KeyboardValueProperty =
            BindableProperty.Create("KeyboardValue", typeof(Keyboard), typeof(ImageEntry), Keyboard.Default, BindingMode.TwoWay, null, OnKeyboardValueChanged);

        public Keyboard KeyboardValue
        {
            get { return (Keyboard)GetValue(KeyboardValueProperty); }
            set
            {
                SetValue(KeyboardValueProperty, value);
                OnPropertyChanged(nameof(KeyboardValue));
            }
        }
        static void OnKeyboardValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ImageEntry imageEntry = bindable as ImageEntry;
            // Assigning a keyboard also sets the shared keyvalue, the last keyboard set on any
            // instance.
            keyvalue = (Keyboard)newValue;
            imageEntry.ValueText.Keyboard = (Keyboard)newValue;
            // The telephone limit of 12 fits the grouped form: 9 digits plus 3 inserted spaces, as
            // in "123 45 67 89".
            if(imageEntry.ValueText.Keyboard == Keyboard.Telephone)
            {
                imageEntry.ValueText.MaxLength = 12;
            }
            else
            {
                imageEntry.ValueText.MaxLength = 50;
            }
             
        }
        public static readonly BindableProperty ValueProperty =
            BindableProperty.Create("Value", typeof(string), typeof(ImageEntry), string.Empty, BindingMode.TwoWay, null, OnValueChanged);

        

       

        static void OnValueChanged(BindableObject bindable, object oldValue, object newValue)
        {
                // Any exception raised while formatting is swallowed, so the entry keeps whatever
                // text it already had.
                try
                {
                    ImageEntry imageEntry = bindable as ImageEntry;
                    if (newValue != null)
                    {
                        if (imageEntry.IsSeparated)
                        {
                            // Removes the separators and symbols listed so that only the digits
                            // are left to regroup, e.g. "123 45 67" becomes "1234567".
                            string output = newValue.ToString().Replace(",", "").Replace(".", "").Replace(" ", "").Replace(";", "").Replace("(", "").Replace(")", "").Replace(";", "").Replace("*","").Replace("/", "").Replace("N", "").Replace("#", "").Replace("+","").Replace("-","");
                            if(imageEntry.KeyboardValue == Keyboard.Telephone)
                            {
                                // Telephone input is cut to 9 digits, the count that TexteFormater
                                // groups into three-digit and two-digit blocks.
                                if (output.Length > 9)
                                {
                                    output = output.Substring(0, 9);
                                }
                                // Traced with "123456789": spaces go in at indexes 3, 6 and 9 in
                                // turn, giving "123 45 67 89".
                                imageEntry.ValueText.Text = TexteFormater(output);


                            }
                            else
                            {
                                // The stripped text is parsed as a double before it is passed on,
                                // so an empty or non-numeric result makes double.Parse throw. That
                                // exception is caught, which leaves the entry text unchanged, e.g.
                                // when the field is cleared.
                                imageEntry.ValueText.Text = AppPos.ViewsModels.SeparateurMillier.Separateur(double.Parse(output));
                            }                           
                        }
                        else
                        {
                            imageEntry.ValueText.Text = newValue.ToString();
                        }
                    }
                    else
                    {
                        // A null value clears the entry rather than showing the text "null".
                        imageEntry.ValueText.Text = string.Empty;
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
                // This copies IsSeparated into the shared static flag each time the getter runs.
                IsSeparatedS = IsSeparated;
                return (string)GetValue(ValueProperty);
            }
            set
            {                
                SetValue(ValueProperty, value);
            }
        }
        /// <summary>
        /// Written only by the Value getter, so it holds the IsSeparated flag of whichever instance
        /// last had Value read.
        /// </summary>
        public static bool IsSeparatedS;
        public static readonly BindableProperty IsPasswordProperty =
            BindableProperty.Create("IsPassword", typeof(bool), typeof(ImageEntry), false, BindingMode.TwoWay, null, OnIsPasswordChanged);
        static void OnIsPasswordChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ImageEntry imageEntry = bindable as ImageEntry;
            imageEntry.ValueText.IsPassword = (bool)newValue;
        }
        public bool IsPassword
        {
            get 
            { 
                return (bool)GetValue(IsPasswordProperty);
            }
            set
            {                
                SetValue(IsPasswordProperty, value);
                OnPropertyChanged(nameof(IsPassword));
            }
        }
        /// <summary>
        /// This property has no change callback. OnValueChanged reads it, so a new setting takes
        /// effect only at the next change of Value.
        /// </summary>
        public static readonly BindableProperty IsSeparatedProperty =
            BindableProperty.Create("IsSeparated", typeof(bool), typeof(ImageEntry), false, BindingMode.TwoWay);


        public bool IsSeparated
        {
            get
            {
                return (bool)GetValue(IsSeparatedProperty);
            }
            set
            {
                SetValue(IsSeparatedProperty, value);
                OnPropertyChanged(nameof(IsSeparated));
            }
        }

        public static readonly BindableProperty PlaceholderProperty =
            BindableProperty.Create("Placeholder", typeof(string), typeof(ImageEntry), string.Empty, BindingMode.TwoWay, null, OnPlaceholderChanged);

        static void OnPlaceholderChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ImageEntry imageEntry = bindable as ImageEntry;
            imageEntry.ValueText.Placeholder = newValue.ToString();
        }

        public string Placeholder
        {
            get { return (string)GetValue(PlaceholderProperty); }
            set
            {
                SetValue(PlaceholderProperty, value);
                OnPropertyChanged(nameof(Placeholder));
            }
        }

        public static readonly BindableProperty TitleProperty =
            BindableProperty.Create("Title", typeof(string), typeof(ImageEntry), string.Empty, BindingMode.TwoWay, null, OnTitleChanged);

        static void OnTitleChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ImageEntry imageEntry = bindable as ImageEntry;
            imageEntry.Label.Text = newValue.ToString();
        }

        public string Title
        {
            get { return (string)GetValue(TitleProperty); }
            set
            {
                SetValue(TitleProperty, value);
                OnPropertyChanged(nameof(Title));
            }
        }

        /// <summary>
        /// The title text is white unless TitleColor is set; OnTitleColorChanged applies it to the
        /// label.
        /// </summary>
        public static readonly BindableProperty TitleColorProperty =
            BindableProperty.Create("TitleColor", typeof(Color), typeof(ImageEntry), Color.White, BindingMode.TwoWay, null, OnTitleColorChanged);
       

        static void OnTitleColorChanged(BindableObject bindable, object oldValue, object newValue)
        {
            ImageEntry imageEntry = bindable as ImageEntry;
            imageEntry.Label.TextColor = (Color)newValue;            
        }

        public Color TitleColor
        {
            get { return (Color)GetValue(TitleColorProperty); }
            set
            {
                SetValue(TitleColorProperty, value);
                OnPropertyChanged(nameof(TitleColor));
            }
        }

        private static string Mask = "XXX XX XX XX";
        /// <summary>
        /// Maps a character index to the separator inserted there. It is static and is rebuilt by
        /// each constructor, so every instance shares one table.
        /// </summary>
        private static IDictionary<int, char> _positions;


        /// <summary>
        /// Walks the position table and inserts each separator into the growing string. Because
        /// every insertion shifts the later characters right, the indexes 3, 6 and 9 refer to the
        /// string after the earlier inserts.
        /// </summary>
        private static string TexteFormater(string text)
        {
                foreach (var item in _positions)
                {
                    // A separator is added only when the text reaches past that index, so short
                    // input gets only the leading groups, e.g. "1234" becomes "123 4".
                    if (text.Length >= item.Key + 1)
                    {
                        var separator = item.Value.ToString();
                        // Skipping the insert when the separator is already in place stops text
                        // that is already grouped from gaining doubled spaces.
                        if (text.Substring(item.Key, 1) != separator)
                        {
                            text = text.Insert(item.Key, separator);
                        }
                    }
                }

            return text;
        }






        /// <summary>
        /// The position table is filled before InitializeComponent. The binding has to follow
        /// InitializeComponent because ValueText exists only after it runs.
        /// </summary>
        public ImageEntry()
        {
            _positions = new Dictionary<int, char>();
            _positions.Add(3, ' ');
            _positions.Add(6, ' ');
            _positions.Add(9, ' ');
            InitializeComponent();
            // With this instance as the source, each keystroke sets Value, and Value's callback
            // writes the formatted text back into the same entry.
            ValueText.SetBinding(Entry.TextProperty, new Binding(nameof(Value), mode: BindingMode.TwoWay, source: this));
           
        }


    }
}
