/*
 * Balance summary with an outstanding amount, a total commission and the per-row commission list;
 * as in the row type, each S-prefixed property formats its number on every read.
 */
using System.Collections.Generic;

namespace AppPos.ViewsModels
{
    public class DataEvtetix
    {
        public DataEvtetix()
        {
        }

        /// <summary>
        /// Encours always starts at 0 here. The list created first is replaced by the argument, so
        /// a null argument leaves dataCommissionEvtetix null.
        /// </summary>
        public DataEvtetix(long PSolde, int PTotal_Commission, List<DataCommissionEvtetix> PdataCommissionEvtetix)
        {
            dataCommissionEvtetix = new List<DataCommissionEvtetix>();
            Solde = PSolde;
            Encours = 0;
            Total_Commission = PTotal_Commission;
            dataCommissionEvtetix = PdataCommissionEvtetix;
        }

        public long Solde { get; set; }
        public string SSolde { get { return SeparateurMillier.Separateur(Solde); } }
        public long Encours { get; set; }
        /// <summary>
        /// Hidden when Encours is zero or negative; the constructor sets it to 0, so an instance
        /// built that way starts hidden.
        /// </summary>
        public bool EncoursIsVisible { get { return Encours > 0 ? true : false; } }
        public string SEncours { get { return SeparateurMillier.Separateur(Encours); } }
        /// <summary>
        /// Nullable here although the constructor takes a plain int; the parameterless constructor
        /// leaves it null.
        /// </summary>
        public int? Total_Commission { get; set; }
        public string STotal_Commission { get { return SeparateurMillier.Separateur(Total_Commission); } }
        public List<DataCommissionEvtetix> dataCommissionEvtetix { get; set; }
    }
}
