/*
 * Data models for Canal subscription offers and for a client's subscription to one of them, linked
 * by ID_Abonnement_Canal.
 */
namespace AppPos.Models
{
    public class Abonnement_CanalM
    {
        public int ID_Abonnement_Canal { get; set; }
        public string Libelle { get; set; }
        public string Logo { get; set; }
        public bool Actif { get; set; }
        public int Montant { get; set; }
        public string Description { get; set; }
        public int Commission { get; set; }

        public string Source 
        {
            get
            {

                // Prefixes the logo name with the drawable resource path: Logo "canal" gives
                // "@drawable/canal", and a null Logo gives "@drawable/" because string.Format
                // writes null as empty.
                return string.Format("@drawable/{0}",Logo);
            }
        }

    }
    public class Abonnement_Canal_ClientM
    {
        public int ID_Client { get; set; }
        public int ID_Abonnement_Canal { get; set; }
        public string Numero_Abonnement { get; set; }
        public string Telephone { get; set; }
        public string Nom { get; set; }
        public string Code_Access { get; set; }
        public bool Client_Direct { get; set; }
    }
}
