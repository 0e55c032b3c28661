/*
 * Subscription details held as strings: holder names, address, city, formula and end date.
 */
namespace AppPos.Models
{
    public class InformationAbonnementM
    {
        public string Noms_Prenoms { get; set; }
        public string Adresse { get; set; }
        public string Ville { get; set; }
        public string Formule { get; set; }
        public string Date_Fin_Abonnement { get; set; }
    }
}
