/*
 * Notification entry with a title, a creation date as text and a description.
 */
namespace AppPos.Models
{
    class NotificationM
    {
        public string Titre { get; set; }
        public string Create_Date { get; set; }
        public string Description { get; set; }
        

    }
}
