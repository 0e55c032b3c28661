/*
 * Three plain data holders with no logic. EvtetixImputHistorique is internal and keyed by a 64-bit
 * ID_Dernier_Element, while GetEvtetixImput carries a list of ItemUpdate pairs plus client,
 * Montant and Numero.
 */
using System;
using System.Collections.Generic;

namespace AppPos.Models
{
    class EvtetixImputHistorique
    {
        public Int64 ID_Dernier_Element { get; set; }
        public int ID_Type { get; set; }
        public int ID_Client { get; set; }
    }

    public class GetEvtetixImput
    {
        public List<ItemUpdate> Element { get; set; }
        public int ID_Client { get; set; }
        public string Montant { get; set; }
        public string Numero { get; set; }

    }

    public class ItemUpdate
    {
        public int ID_Type { get; set; }
        /// <summary>
        /// A double, matching the type of ItemElementM.ID_Element.
        /// </summary>
        public double ID_Element { get; set; }
    }
}
