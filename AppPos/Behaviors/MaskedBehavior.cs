/*
 * Formats an Entry's text against a mask while the user types. Setting Mask rebuilds a table of
 * the mask's literal characters by index, and every TextChanged event checks the text against that
 * table. Each 'X' in the mask is a free slot; any other character is a literal that gets inserted
 * at its index when the typed character there differs. Input longer than the mask is cut back by
 * one character. With an empty or null mask the table is null and text passes through untouched.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace AppPos.Behaviors
{
    public class MaskedBehavior : Behavior<Entry>
    {
        /// <summary>
        /// Maps each mask index that is not 'X' to the literal character it requires; null means no
        /// mask is active.
        /// </summary>
        private IDictionary<int, char> _positions;

        string _mask = "";

        public string Mask
        {
            get => _mask;
            set
            {
                _mask = value;
                // Positions are recomputed on every assignment, so changing Mask at runtime takes
                // effect on the next keystroke.
                SetPositions();
            }
        }

        protected override void OnAttachedTo(Entry entry)
        {
            // The handler is attached here and removed in OnDetachingFrom, so the Entry does not
            // keep calling it after the behavior is gone.
            entry.TextChanged += OnEntryTextChanged;
            base.OnAttachedTo(entry);
        }

        protected override void OnDetachingFrom(Entry entry)
        {
            entry.TextChanged -= OnEntryTextChanged;
            base.OnDetachingFrom(entry);
        }

        void SetPositions()
        {
            // A null or empty mask turns the behavior off, because OnEntryTextChanged returns
            // early when _positions is null.
            if (string.IsNullOrEmpty(Mask))
            {
                _positions = null;
                return;
            }

            var positions = new Dictionary<int, char>();

            for (var i = 0; i < Mask.Length; i++)
            {
                // For mask "XX-XX" only index 2 is stored, giving {2:'-'}.
                if (Mask[i] != 'X')
                {
                    positions.Add(i, Mask[i]);
                }
            }

            _positions = positions;
        }

        void OnEntryTextChanged(object sender, TextChangedEventArgs args)
        {
            var entry = sender as Entry;
            var text = entry.Text;

            // Whitespace-only text, such as a cleared field, is left as it is.
            if (string.IsNullOrWhiteSpace(text) || _positions == null)
            {
                return;
            }

            // Check if no more entries are valid according to the mask. If so, delete the last entry. This prevents typing more than the mask can handle.
            if (text.Length > _mask.Length)
            {
                // Assigning Text raises TextChanged again, so the handler runs once more on the
                // shortened text. With mask "XX-XX", "12-345" becomes "12-34".
                entry.Text = text.Remove(text.Length - 1);
                return;
            }


            foreach (var _position in _positions)
            {
                // Only literals at indexes the text already reaches are checked, so a separator is
                // not added before the user types up to it.
                if (text.Length >= _position.Key + 1)
                {
                    var value = _position.Value.ToString();

                    if (text.Substring(_position.Key, 1) != value)
                    {
                        // With mask "XX-XX" and typed "123", index 2 holds '3' rather than '-', so
                        // the text becomes "12-3". The following characters shift right.
                        text = text.Insert(_position.Key, value);
                    }
                }
            }

            // The Text is set only on a real change. That write triggers this handler again, and
            // the second pass finds the text already matches and stops.
            if (entry.Text != text)
            {
                entry.Text = text;
            }
        }
    }
}
