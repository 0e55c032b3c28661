/*
 * Result entry carrying a status code, a message, two double identifiers, a type id and an
 * attached DataEvtetix.
 */
namespace AppPos.ViewsModels
{
    public class ItemElement
    {
        public int Statut { get; set; }
        public string Message { get; set; }
        public double ID_Element { get; set; }
        public double ID_Recu { get; set; }
        public int ID_Type { get; set; }
        public DataEvtetix dataEvtetix { get; set; }
    }
}
