/*
 * Product entry listed in Data.Produit, with unit price, an active flag, a multiple, and separate
 * minimum and maximum for POS and Stk.
 */
namespace AppPos.ViewsModels
{
    public class Operateur
    {
        public int ID_Operateur { get; set; }
        public string Libelle { get; set; }
        public double Prix_Unitaire { get; set; }
        public string Logo { get; set; }
        public bool Actif { get; set; }
        public int Multiple { get; set; }
        public int Minimum_POS { get; set; }
        public int Minimum_Stk { get; set; }
        public int Maximum_POS { get; set; }
        public int Maximum_Stk { get; set; }
        public string Source { get { return $"@drawable/{Logo.ToLower()}"; } }
    }
}
