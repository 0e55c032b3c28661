/*
 * Minimal id and label pair; Data.Localite is a list of these.
 */
namespace AppPos.ViewsModels
{
    public class ListItem
    {
        public int id { get; set; }
        public string Libelle { get; set; }
    }
}
