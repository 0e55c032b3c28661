/*
 * Account record cached under "UserData"; Data.Authorization reads its Publickey and Secretkey on
 * every call.
 */
namespace AppPos.ViewsModels
{
    public class UserData
    {
        public int ID_Client { get; set; }
        public int ID_Zone { get; set; }
        public string Nom { get; set; }
        public long Numero_Personnel { get; set; }
        public string Code_Access { get; set; }

        public int Encours { get; set; }

        public string Code_Promo { get; set; }
        public string Numero_Orange_Money { get; set; }
        public string Numero_Retour_Momo { get; set; }
        public string Numero_Retour_Ormo { get; set; }
        public bool Activer_Pos { get; set; }
        public bool Activer_Depot { get; set; }

        /// <summary>
        /// A new instance keeps these initializer strings until the keys are set or the cached
        /// record replaces the object.
        /// </summary>
        public string Secretkey { get; set; } = "YOUR_SECRET_KEY";
        public string Publickey { get; set; } = "YOUR_PUBLIC_KEY";
    }
}
