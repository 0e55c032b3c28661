/*
 * Plain data holder for ID_Client, Montant, NumeroRecharger, Code_Acces and Nom, with no behaviour
 * of its own.
 */
namespace AppPos.Models
{
   public class AchatM
    {
        public int ID_Client { get; set; }
        public string Montant { get; set; }
        public string NumeroRecharger { get; set; }
        public string Code_Acces { get; set; }
        
        public string Nom { get; set; }
        
    }
}
