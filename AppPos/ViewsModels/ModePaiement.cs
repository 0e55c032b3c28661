/*
 * Payment mode with its operator id and Depot/Retrait flags; Source builds a drawable path from
 * the lowercased Logo and throws when Logo is null.
 */
namespace AppPos.ViewsModels
{
    public class ModePaiement
    {
        public int Id { get; set; }
        public string Libelle { get; set; }
        public string Logo { get; set; }

        public string Source { get { return $"@drawable/{Logo.ToLower()}"; } }
        public int ID_Operateur { get; set; }
        public bool Depot { get; set; }
        public bool Retrait { get; set; }
    }
}
