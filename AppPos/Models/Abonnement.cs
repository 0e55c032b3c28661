/*
 * Holds a client ID, a subscription number and a long identifier.
 */
namespace AppPos.Models
{
    public class Abonnement
    {
        public int ID_Client { get; set; }
        public string Numero_Abonnement { get; set; }
        public long ID_Abonnement_Client { get; set; }
    }
}
