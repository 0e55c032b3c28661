/*
 * Fee and commission terms for one payment mode, with Min and Max bounds and an int
 * Fixe_Ou_Pourcentage flag.
 */
namespace AppPos.ViewsModels
{
    //ID_Mode,Frais,Commission,Min,Max,Fixe_Ou_Pourcentage
    public class ModePaiementCommission
    {
        public int ID_Mode { get; set; }
        public double Frais { get; set; }
        public double Commission { get; set; }
        public int Min { get; set; }
        public int Max { get; set; }
        public int Fixe_Ou_Pourcentage { get; set; }
    }
}
