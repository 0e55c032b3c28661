// Stand-in for Xamarin.Essentials' Contacts, Contact and ContactPhone: the picker returns
// StandIn.PickedContact (null = the user cancelled).
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Xamarin.Essentials
{
    public static class Contacts
    {
        /// <summary>
        /// Returns the knob at once without showing any picker, unlike the device call, which opens
        /// the system contact picker.
        /// </summary>
        public static Task<Contact> PickContactAsync() => Task.FromResult(StandIn.PickedContact);
    }

    public class Contact
    {
        public Contact(string displayName, params string[] phoneNumbers)
        {
            DisplayName = displayName;
            foreach (var number in phoneNumbers)
            {
                Phones.Add(new ContactPhone(number));
            }
        }

        public string DisplayName { get; set; }
        public List<ContactPhone> Phones { get; } = new List<ContactPhone>();
    }

    public class ContactPhone
    {
        public ContactPhone(string phoneNumber)
        {
            PhoneNumber = phoneNumber;
        }

        public string PhoneNumber { get; set; }
    }
}
