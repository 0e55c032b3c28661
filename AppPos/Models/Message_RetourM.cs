/*
 * Server reply with an integer status and a text message.
 */
namespace AppPos.Models
{
    public class Message_RetourM
    {
        public int Statut { get; set; }
        public string Message { get; set; }
    }
}
