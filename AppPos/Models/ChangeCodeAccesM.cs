/*
 * Request body for changing an access code; this class does not check that the new code matches
 * its confirmation.
 */
namespace AppPos.Models
{
    public class ChangeCodeAccesM
    {
        public int ID_Client { get; set; }
        public string Ancien_Code_Access { get; set; }
        public string Nouveau_Code_Access { get; set; }
        public string Confirmation_Nouveau_Code_Access { get; set; }
    }
}
