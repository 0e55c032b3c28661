/*
 * Deposit request. Montant is kept as a string, and Stk starts as true.
 */
namespace AppPos.Models
{
    public class DepotM
    {
        public int ID_Client { get; set; }
        public byte ID_Mode { get; set; }
        public string Montant { get; set; }
        public string Numero { get; set; }
        public bool Stk { get; set; } = true;
        
    }
}
