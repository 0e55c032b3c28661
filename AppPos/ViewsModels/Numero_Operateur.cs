/*
 * Pairs an operator id with an int Debut; stored under "Operateur_Plage_Numero".
 */
namespace AppPos.ViewsModels
{
    public class Numero_Operateur
    {
        public int ID_Operateur { get; set; }
        public int Debut { get; set; }
    }
}
