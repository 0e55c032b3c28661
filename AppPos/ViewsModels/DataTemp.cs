/*
 * Carries a client's id, name, int balance and a list of operation records together.
 */
using System.Collections.Generic;

namespace AppPos.ViewsModels
{
    public class DataTemp
    {
        public int ID_Client { get; set; }
        public string Nom { get; set; }

        public int Solde { get; set; }
        public List<operation> Historique { get; set; }
    }
}
