/*
 * Holds the relative request paths that are resolved against the HttpClient base addresses in
 * ApiCaller, along with the base URL of the main backend.
 */
namespace AppPos.Service
{
    public static class ApiRoutes
    {
        /// <summary>
        /// Each constant is a path relative to BaseUrl, with no leading slash, so HttpClient
        /// appends it to the base address rather than to the host root.
        /// </summary>
        public const string Login = "api/LoginV1/LoginEvtetix";
        public const string TestConnextion = "api/Login/0";
        public const string Home = "api/Home/";
        public const string Localite = "api/Localite";
        public const string Produit = "api/Produit/";

        public const string AchatStk = "api/AppEvtetixSaveData/AchatStk";
        public const string AchatPdv = "api/AppEvtetixSaveData/AchatPos";
        public const string Depot = "api/AppEvtetixSaveData/Depot";
        public const string Retrait = "api/AppEvtetixSaveData/Retrait";
        public const string Canal = "api/AppEvtetixSaveData/AbonnementCanalClientPos";

        public const string GetEtatEvtetix = "api/Rapport/GetEtatEvtetix";
        public const string GetDepot = "api/Depot/GetDepotStk";
        public const string GetRetrait = "api/Retrait/GetRetrait";
        public const string GetRapport = "api/Achat_Stk/GetRapport";
        public const string GetCommission = "api/AppEvtetixSaveData/GetCommission";
        public const string GetVenteByNumero = "api/Achat_Stk/GetVenteByNumero";

        public const string GetHistorique = "api/RapportEvtetix/GetHistorique";

        public const string Client = "api/Client/NouveauV1";
        public const string SuprimerClient = "api/Client/Supprimer";
        public const string SuprimerClientLocalisation = "api/Client/SupprimerLocalisation";
        public const string ModifierInfos = "api/Client/ModifierInfos";
        public const string ChangeCodeAcces = "api/Client/ChangeCodeAcces";
        public const string GetClientByID = "api/Client/";
        /// <summary>
        /// GetHome has the same value as Home.
        /// </summary>
        public const string GetHome = "api/Home/";


        public const string PostData = "api/Data/GlobalDataEvtetix";
        public const string GetData = "api/Data/";

        public const string PostGeoLocalisation = "api/GeoLocalisation/PostGeoLocalisation";
        public const string GetPromotion = "api/Recrutement/";

        public const string GetNotification = "api/Notification";
        public const string PostNotification = "api/Notification/";
        /// <summary>
        /// BaseUrl is a static field, not a constant: it is read once from the "ApiRoutes.BaseUrl"
        /// preference when the class is first used, with a fixed default. Later changes to the
        /// preference are not picked up until the process restarts.
        /// </summary>
        public static string BaseUrl = Xamarin.Essentials.Preferences.Get("ApiRoutes.BaseUrl", "https://pos.posbackend.example/");

        /// <summary>
        /// Unlike the other routes, this one has no "api/" prefix, so it resolves directly under
        /// whichever base address is used for the request.
        /// </summary>
        public const string InfosTV = "Information";


    }
}
