/*
 * Settings object stored in the cache under "GlobalData" and loaded into Data.globalData by
 * Data.InitGlobalDataAsync.
 */
namespace AppPos.ViewsModels
{
    public class GlobalData
    {
        public string Version { get; set; }

        public string Description_Version { get; set; }
        public string Whatsapp { get; set; }
        public string Contact_Orange { get; set; }
        public string Contact_Mtn { get; set; }
        public string ShareUri { get; set; }
        public bool Can_Acces { get; set; }
        public string URL_API { get; set; }
        public string Devise { get; set; }
        /// <summary>
        /// The numbers, codes, commissions and minimum amounts below are held as strings, so any
        /// arithmetic on them needs parsing first; the Ormo and Momo fields come in matching pairs.
        /// </summary>
        public string Numero_Retour_Ormo { get; set; }
        public string Numero_RetourMomo { get; set; }
        public string Code_Retour_Ormo { get; set; }
        public string Code_Retour_Momo { get; set; }
        public string Commission_Retour_Ormo { get; set; }
        public string Commission_Retour_Momo { get; set; }
        public string Destinataire_Retour_Ormo { get; set; }
        public string Destinataire_Retour_Momo { get; set; }
        public string Montant_Minimal_Retour_Ormo { get; set; }
        public string Montant_Minimal_Retour_Momo { get; set; }
    }
}
