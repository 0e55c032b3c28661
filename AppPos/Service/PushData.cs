using System.Collections.Generic;
using AppPos.ViewsModels;

namespace AppPos.Service
{
    /// <summary>
    /// Property names are the JSON keys of the pushed payload; renaming one stops Newtonsoft from
    /// filling it.
    /// </summary>
    public class PushData
    {
        public int T { get; set; }    //T ===> type de message | valeurs possibles 1 => depot  2 => retrait  3 => Achat  4 => Pos
        public double I { get; set; }  //I ===> Identifiant | Peut etre ID_Depot,  ID_Retrait, ID_Vente, ID_Vente_Pos
        public int E { get; set; }  //E ===> Etat_Clients | 1 => Consommé chez Client / 2 => Consommé côté serveur
        public long S { get; set; } //S ====> Solde envoi par le serveur
        public int TC { get; set; } //  TC ==> Type Commission
        public string M { get; set; }
        public bool DM { get; set; }
        /// <summary>
        /// Null when the payload has no DCS key.
        /// </summary>
        public List<DataCommissionEvtetix> DCS { get; set; }

    }
}
