/*
 * A Xamarin.Forms content view that wraps an entry (ValueText), a title label (Label), a
 * contact-name label (NomContact) and an image (Icone) for entering a phone number or amount. Each
 * bindable property pushes its value into a child view through its propertyChanged callback. Value
 * is bound two-way to the entry text, so typing and setting Value both pass through
 * OnValueChanged, which strips punctuation, reformats the text and picks an icon from the first
 * three digits via Data's operator ranges and products. A tap handler requests contact permission,
 * checks a cached "AccepContact" flag and fills the entry from the picked contact's first phone
 * number.
 */
using System;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using AppPos.ViewsModels;
using Akavache;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace AppPos.UserControls
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class ContactPicker : ContentView
    {
        /// <summary>
        /// InitializeComponent must run before SetBinding, because it creates ValueText; the
        /// two-way binding makes entry edits update Value and Value changes update the entry.
        /// </summary>
        public ContactPicker ()
        {
            InitializeComponent ();
            //Bind EntryValue property of Entry to Value property of the control
            ValueText.SetBinding (Entry.TextProperty, new Binding () { Path = nameof (Value), Source = this, Mode = BindingMode.TwoWay });
        }
        public static Keyboard keyvalue;
        /// <summary>
        /// Icone BindableProperty
        /// </summary>
        public static readonly BindableProperty IconeSourceProperty = BindableProperty.Create (nameof (IconeSource), typeof (string), typeof (ContactPicker), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnIconeChanged);

        /// <summary>
        /// newValue?.ToString() passes a null source through when the value is null instead of
        /// throwing.
        /// </summary>
        static void OnIconeChanged (BindableObject bindable, object oldValue, object newValue)
        {
            (bindable as ContactPicker).Icone.Source = newValue?.ToString ();
        }
        /// <summary>
        /// gets or sets Icone value
        /// </summary>
        public string IconeSource
        {
            get { return (string)GetValue (IconeSourceProperty); }
            set
            {
                // SetValue raises PropertyChanged only when the value differs; the explicit
                // OnPropertyChanged below raises it again, even for an unchanged value.
                SetValue (IconeSourceProperty, value);
                OnPropertyChanged (nameof (IconeSource));
            }
        }

        /// <summary>
        /// KeyBoard BindableProperty
        /// </summary>
        public static readonly BindableProperty KeyboardValueProperty = BindableProperty.Create (nameof (KeyboardValue), typeof (Keyboard), typeof (ContactPicker), Keyboard.Default, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnKeyboardValueChanged);

        static void OnKeyboardValueChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ContactPicker)bindable;
            // keyvalue is static, so it holds the keyboard from whichever ContactPicker last
            // changed KeyboardValue.
            keyvalue = (Keyboard)newValue;
            // OnValueChanged compares KeyboardValue with Keyboard.Telephone to choose between
            // phone formatting and thousands separation, so this also decides how later values are
            // shown.
            control.ValueText.Keyboard = (Keyboard)newValue;
        }
        /// <summary>
        /// gets or sets KeyBoard value
        /// </summary>
        public Keyboard KeyboardValue
        {
            get { return (Keyboard)GetValue (KeyboardValueProperty); }
            set
            {
                SetValue (KeyboardValueProperty, value);
                OnPropertyChanged (nameof (KeyboardValue));
            }
        }
        /// <summary>
        /// Value BindableProperty
        /// </summary>
        public static readonly BindableProperty ValueProperty = BindableProperty.Create (nameof (Value), typeof (string), typeof (ContactPicker), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnValueChanged);

        /// <summary>
        /// Entry edits reach this callback through the constructor's binding, and writing
        /// ValueText.Text here feeds back into Value. Because a bindable property fires its
        /// callback only when the value changes, the loop stops once the formatter returns the same
        /// text for the same digits. Every branch writes the entry, NomContact or Icone.
        /// </summary>
        static void OnValueChanged (BindableObject bindable, object oldValue, object newValue)
        {
            try
            {
              
                ContactPicker control = (ContactPicker)bindable;
                if (newValue != null)
                {
                    if (control.IsSeparated)
                    {
                        // Removes the listed separators, '+' and uppercase 'N' only; for example
                        // "(077) 12-34" becomes "0771234". Letters other than 'N' are kept.
                        string NumTel = newValue.ToString().Replace(",", "").Replace(".", "").Replace(" ", "").Replace(";", "").Replace("(", "").Replace(")", "").Replace(";", "").Replace("*", "").Replace("/", "").Replace("N", "").Replace("#", "").Replace("+", "").Replace("-", ""); ;
                        // Text that strips to nothing, such as "--", clears both the entry and the
                        // contact name.
                        if (!string.IsNullOrEmpty(NumTel) && !string.IsNullOrWhiteSpace(NumTel))
                        {
                            //Separation Numero
                            if (control.KeyboardValue == Keyboard.Telephone)
                            {
                               control.ValueText.Text = FormatNumeroTelephone.FormatNumero(NumTel);

                            }
                            else
                            {
                                // double.Parse fails on leftover letters, and the exception falls
                                // to the empty catch below, leaving the entry as typed and the
                                // icon unchanged. Since '.' and ',' are removed first, "1,234.5"
                                // is parsed as 12345.
                                control.ValueText.Text = SeparateurMillier.Separateur(double.Parse(NumTel));
                            }
                        }
                        else
                        {
                            control.NomContact.Text = string.Empty;
                            control.ValueText.Text = string.Empty;

                        }
                    }
                    else
                    {
                        // Without separation the text is copied back unchanged, so the binding
                        // settles at once.
                        control.ValueText.Text = newValue.ToString ();
                    }


                    // Stripped again regardless of IsSeparated, because the operator lookup needs
                    // raw digits even when the entry shows unseparated text.
                    string NumTel2 = newValue.ToString().Replace(",", "").Replace(".", "").Replace(" ", "").Replace(";", "").Replace("(", "").Replace(")", "").Replace(";", "").Replace("*", "").Replace("/", "").Replace("N", "").Replace("#", "").Replace("+", "").Replace("-", ""); ;

                        //Verification numero SIM
                        if(control.IsPhoneNumber)
                        {
                            // Fewer than three digits, such as "07", cannot be matched against a
                            // range and get the generic call icon.
                            if (NumTel2.Length >= 3)
                            {
                                // The first three characters are parsed as an integer, so
                                // "0771234" gives 77 with the leading zero dropped; that is the
                                // number compared with Debut. Non-digit characters there throw and
                                // are swallowed below.
                                var numdebut = int.Parse(NumTel2.Substring(0, 3));
                                var op = Data.Operateur_Plage_Numero.Where((c) => c.Debut == numdebut).Select((c) => c.ID_Operateur).FirstOrDefault();
                                var produit = Data.Produit.Where((c) => c.ID_Operateur == op).FirstOrDefault();
                                // When no operator range or product matches, the generic call
                                // icon is shown.
                                if (produit != null)
                                {
                                    control.Icone.Source = produit.Source;
                                }
                                else
                                {
                                    control.Icone.Source = "@drawable/outline_call_black_24";
                                }

                            }
                            else
                            {
                                control.Icone.Source = "@drawable/outline_call_black_24";
                            }
                        }else
                        {
                            control.Icone.Source = "@drawable/outline_call_black_24";
                        }
                }
                else
                {
                    // A null value resets all three child views and shows a different icon from
                    // the generic call one used for unmatched numbers.
                    control.NomContact.Text = string.Empty;
                    control.ValueText.Text = string.Empty;
                    control.Icone.Source = "@drawable/canal_plus_tv";
                }

            }
            catch (Exception)
            {
               
            }
        }
        /// <summary>
        /// gets or sets Value value
        /// </summary>
        public string Value
        {
            // The setter raises no extra OnPropertyChanged, unlike the other properties; SetValue
            // alone notifies, and only on a real change.
            get { return (string)GetValue (ValueProperty); }
            set
            {
                SetValue (ValueProperty, value);
            }
        }

        /// <summary>
        /// IsPassword BindableProperty
        /// </summary>
        public static readonly BindableProperty IsPasswordProperty = BindableProperty.Create (nameof (IsPassword), typeof (bool), typeof (ContactPicker), false, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnIsPasswordChanged);

        static void OnIsPasswordChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ContactPicker)bindable;
            control.ValueText.IsPassword = (bool)newValue;
        }
        /// <summary>
        /// gets or sets IsPassword value
        /// </summary>
        public bool IsPassword
        {
            get { return (bool)GetValue (IsPasswordProperty); }
            set
            {
                SetValue (IsPasswordProperty, value);
                OnPropertyChanged (nameof (IsPassword));
            }
        }

        /// <summary>
        /// ValueMaxLength BindableProperty
        /// </summary>
        public static readonly BindableProperty ValueMaxLengthProperty = BindableProperty.Create (nameof (ValueMaxLength), typeof (int), typeof (ContactPicker), 12, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnValueMaxLengthChanged);

        static void OnValueMaxLengthChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ContactPicker)bindable;
            // Default length is 12 characters; any separators in the formatted text count toward
            // it.
            control.ValueText.MaxLength = (int)newValue;
        }
        /// <summary>
        /// gets or sets ValueMaxLength value
        /// </summary>
        public int ValueMaxLength
        {
            get { return (int)GetValue (ValueMaxLengthProperty); }
            set
            {
                SetValue (ValueMaxLengthProperty, value);
                OnPropertyChanged (nameof (ValueMaxLength));
            }
        }

        /// <summary>
        /// IsPhoneNumber BindableProperty
        /// </summary>
        public static readonly BindableProperty IsPhoneNumberProperty = BindableProperty.Create (nameof (IsPhoneNumber), typeof (bool), typeof (ContactPicker), true, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPhoneNumberChanged);

        /// <summary>
        /// Static, so it holds whatever value the last ContactPicker set, through either the setter
        /// or the callback; its default true matches the property default.
        /// </summary>
        public static bool IsPhoneNumberS = true;


        /// <summary>
        /// Only the static mirror is updated here; OnValueChanged reads the instance property, so a
        /// new setting takes effect at the next Value change.
        /// </summary>
        static void OnPhoneNumberChanged (BindableObject bindable, object oldValue, object newValue)
        {
            IsPhoneNumberS = (bool)newValue;
        }
        /// <summary>
        /// gets or sets IsPhoneNumber value
        /// </summary>
        public bool IsPhoneNumber
        {
            get { return (bool)GetValue (IsPhoneNumberProperty); }
            set
            {
                // Written before SetValue, so the static copy is refreshed even when the value is
                // unchanged and the callback does not fire.
                IsPhoneNumberS = value;
                SetValue (IsPhoneNumberProperty, value);
            }
        }

        /// <summary>
        /// IsSeparated BindableProperty
        /// </summary>
        public static readonly BindableProperty IsSeparatedProperty = BindableProperty.Create (nameof (IsSeparated), typeof (bool), typeof (ContactPicker), true, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// gets or sets IsSeparated value
        /// </summary>
        public bool IsSeparated
        {
            // Has no change callback and is read only in OnValueChanged, so toggling it leaves the
            // current text as formatted until Value changes again.
            get { return (bool)GetValue (IsSeparatedProperty); }
            set { SetValue (IsSeparatedProperty, value); }
        }



        /// <summary>
        /// Placeholder BindableProperty
        /// </summary>
        public static readonly BindableProperty PlaceholderProperty = BindableProperty.Create (nameof (Placeholder), typeof (string), typeof (ContactPicker), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnPlaceholderChanged);

        static void OnPlaceholderChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ContactPicker)bindable;
            // Copies the placeholder text into the inner entry.
            control.ValueText.Placeholder = newValue.ToString ();
        }
        /// <summary>
        /// gets or sets Placeholder value
        /// </summary>
        public string Placeholder
        {
            get { return (string)GetValue (PlaceholderProperty); }
            set
            {
                SetValue (PlaceholderProperty, value);
                OnPropertyChanged (nameof (Placeholder));
            }
        }

        /// <summary>
        /// Title BindableProperty
        /// </summary>
        public static readonly BindableProperty TitleProperty = BindableProperty.Create (nameof (Title), typeof (string), typeof (ContactPicker), string.Empty, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTitleChanged);

        static void OnTitleChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ContactPicker)bindable;
            // Title is shown by the Label child; TitleColor below colours it, white by default.
            control.Label.Text = newValue.ToString ();
        }
        /// <summary>
        /// gets or sets Title value
        /// </summary>
        public string Title
        {
            get { return (string)GetValue (TitleProperty); }
            set
            {
                SetValue (TitleProperty, value);
                OnPropertyChanged (nameof (Title));
            }
        }

        /// <summary>
        /// TitleColor BindableProperty
        /// </summary>
        public static readonly BindableProperty TitleColorProperty = BindableProperty.Create (nameof (TitleColor), typeof (Color), typeof (ContactPicker), Color.White, defaultBindingMode: BindingMode.TwoWay, propertyChanged: OnTitleColorChanged);

        static void OnTitleColorChanged (BindableObject bindable, object oldValue, object newValue)
        {
            var control = (ContactPicker)bindable;
            control.Label.TextColor = (Color)newValue;
        }
        /// <summary>
        /// gets or sets TitleColor value
        /// </summary>
        public Color TitleColor
        {
            get { return (Color)GetValue (TitleColorProperty); }
            set
            {
                SetValue (TitleColorProperty, value);
                OnPropertyChanged (nameof (TitleColor));
            }
        }





        /// <summary>
        /// Nom BindableProperty
        /// </summary>
        public static readonly BindableProperty NomProperty = BindableProperty.Create (nameof (Nom), typeof (string), typeof (ContactPicker), string.Empty, defaultBindingMode: BindingMode.TwoWay);

        /// <summary>
        /// gets or sets Nom value
        /// </summary>
        public string Nom
        {
            // Not tied to any child view; ContactPickerTappedAsync sets it with the picked name so
            // bound pages can read it, and clears it on failure.
            get { return (string)GetValue (NomProperty); }
            set
            {
                SetValue (NomProperty, value);
                OnPropertyChanged (nameof (Nom));
            }
        }



        /// <summary>
        /// Requests permission, then reads the cached "AccepContact" flag from Akavache's
        /// LocalMachine cache. If the flag is true it opens the system contact picker and copies
        /// the name and the first phone number. Akavache's GetObject throws when the key is
        /// missing, which reaches the catch and clears the fields, as a false flag does.
        /// </summary>
        async Task ContactPickerTappedAsync()
        {
            try
            {
                await ContactApp.RequewtPermission();

                if (await Akavache.BlobCache.LocalMachine.GetObject<bool>("AccepContact"))
                {
                    // Xamarin.Essentials returns null when the user cancels, and the current name
                    // and number are then kept.
                    var contact = await Contacts.PickContactAsync ();

                    if (contact != null)
                    {
                        NomContact.Text = contact.DisplayName;
                        Nom = contact.DisplayName;
                        if(IsPhoneNumber)
                        {
                            // Only the first phone is used; a contact with no phones throws here
                            // and the catch clears everything.
                            string num = contact.Phones [0].PhoneNumber;
                            num = num.Replace(",", "").Replace(".", "").Replace(" ", "").Replace(";", "").Replace("(", "").Replace(")", "").Replace(";", "").Replace("*", "").Replace("/", "").Replace("N", "").Replace("#", "").Replace("+", "").Replace("-", "");
                            // Keeps the last nine digits, so "+261 34 123 4567" strips to
                            // "261341234567" and becomes "341234567". A number shorter than nine
                            // digits makes Substring throw, which clears the fields. Writing
                            // ValueText.Text passes through the binding into Value, so
                            // OnValueChanged formats it and sets the icon.
                            ValueText.Text = num.Substring (num.Length - 9, 9);
                            

                        }else
                        {
                            string num = contact.Phones[0].PhoneNumber;
                            // When not in phone mode the whole stripped number is kept with no
                            // trimming to nine digits.
                            ValueText.Text = num.Replace(",", "").Replace(".", "").Replace(" ", "").Replace(";", "").Replace("(", "").Replace(")", "").Replace(";", "").Replace("*", "").Replace("/", "").Replace("N", "").Replace("#", "").Replace("+", "").Replace("-", "");
                        }
                        

                       
                    }

                }else
                {
                    Nom = string.Empty;
                    ValueText.Text = string.Empty;
                    NomContact.Text = string.Empty;
                    
                }
               
               
               

            }catch (Exception)
            {
               
               
                // Any failure from permission, cache, picker or substring leaves the control empty
                // rather than partly filled.
                Nom = string.Empty;
                ValueText.Text = string.Empty;
                NomContact.Text = string.Empty;
            }
           
        }

        /// <summary>
        /// Tap handler that shares the name of the async method; it starts it without awaiting and
        /// discards the task, and that method catches its own exceptions.
        /// </summary>
        private void ContactPickerTappedAsync(object sender, EventArgs e)
        {
            ContactPickerTappedAsync();
        }

        public void SetFocus ()
        {
            // Focus is requested only when the entry does not already have it.
            if (!ValueText.IsFocused)
            {
                ValueText.Focus ();
            }
        }
    }
}
