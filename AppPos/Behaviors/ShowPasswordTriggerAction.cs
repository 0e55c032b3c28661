/*
 * Toggles a password field's visibility flag each time its ImageButton fires the trigger, and
 * swaps the button's icon. HidePassword raises PropertyChanged and DisplayImage only when its
 * value actually changes, so bindings and listeners can update the Entry.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

namespace AppPos.Behaviors
{
    public class ShowPasswordTriggerAction : TriggerAction<ImageButton>, INotifyPropertyChanged
    {
        private bool _hidePassword = true;

        public string ShowIcon { get; set; }

        public string HideIcon { get; set; }

        public event EventHandler DisplayImage;

        public bool HidePassword
        {
            get => _hidePassword;
            set
            {
                if (_hidePassword != value)
                {
                    _hidePassword = value;

                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(HidePassword)));
                    OnDisplayImage();
                }
            }
        }

        public void OnDisplayImage()
        {
            if (DisplayImage != null)
            {
                DisplayImage.Invoke(this, EventArgs.Empty);
            }
        }

        protected override void Invoke(ImageButton sender)
        {
            // The icon is chosen from the state before the flip: while the password is hidden the
            // button shows ShowIcon, and the next line then reveals the password.
            sender.Source = HidePassword ? ShowIcon : HideIcon;
            HidePassword = !HidePassword;
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }
}
