/*
 * One row of commission figures: a label and logo with operation count, quantity, amount and
 * commission. Each number is paired with an S-prefixed string computed on every read through
 * SeparateurMillier.Separateur, so the strings have no setter and always follow the current
 * number.
 */
namespace AppPos.ViewsModels
{
    public class DataCommissionEvtetix
    {
        public int ID { get; set; }

        public string Libelle { get; set; }
        public string Logo { get; set; }
        public int NB_Operation { get; set; }
        public string SNB_Operation { get { return SeparateurMillier.Separateur(NB_Operation); } }
        public int Quantite { get; set; }
        public string SQuantite { get { return SeparateurMillier.Separateur(Quantite); } }
        public double Montant { get; set; }
        public string SMontant { get { return SeparateurMillier.Separateur(Montant); } }
        public double Commission { get; set; }
        public string SCommission { get { return SeparateurMillier.Separateur(Commission); } }
    }
}
