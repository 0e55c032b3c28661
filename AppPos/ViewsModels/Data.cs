/*
 * Holds the app's shared state in static members and reloads it from Akavache's LocalMachine
 * cache. Each Init…Async method awaits cached objects by fixed key and assigns them straight into
 * the static members. Any exception or null result becomes false, so callers only see a true/false
 * outcome. InitGlobalDataAsync fills the settings and reference lists, InitUserDataAsync the
 * account and InitEvtetixDataAsync the balance data. Authorization is then computed from whatever
 * userData holds at the time; Historique and Date_Derniere_Operation are not loaded by any of
 * these methods.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;
using AppPos.Models;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    public static class Data
    {
        public static bool PopUpIsOpen { get; set; }

        #region GlobalData

        public static List<Operateur> Produit { get; set; }
        public static List<ListItem> Localite { get; set; }
        public static List<ModePaiement> ModePaiement { get; set; }
        public static List<Numero_Operateur> Operateur_Plage_Numero { get; set; }
        public static List<ModePaiementCommission> ModePaiementCommission { get; set; }
        public static List<Abonnement_CanalM> Abonnement_Canal { get; set; }
        public static List<operation> Historique { get; set; }
        public static DateTime Date_Derniere_Operation { get; set; }

        #endregion GlobalData

        #region Autre

        /// <summary>
        /// Recomputed on every read from userData: Publickey and Secretkey are joined with a colon,
        /// encoded as ISO-8859-1 bytes and Base64-encoded, the credential form used by HTTP Basic
        /// authentication.
        /// </summary>
        public static string Authorization
        {
            get { return Convert.ToBase64String(System.Text.Encoding.GetEncoding("ISO-8859-1").GetBytes(userData.Publickey + ":" + userData.Secretkey)); }
        }

        /// <summary>
        /// These start as empty default instances, so they can be read before any Init method runs;
        /// an Init method that gets null from the cache replaces them with null.
        /// </summary>
        public static DataEvtetix dataEvtetix = new DataEvtetix();
        public static UserData userData = new UserData();
        public static GlobalData globalData = new GlobalData();
        public static string Message { get; set; } = string.Empty;
        public static bool Display_Message { get; set; } = false;
        public static async Task<bool> InitGlobalDataAsync()

        {
            try
            {
                // LabeledSwitch is loaded in its own try, so a missing or failing entry only
                // resets it to false and does not stop the loads below.
                Data.LabeledSwitch = await Akavache.BlobCache.LocalMachine.GetObject<bool>("LabeledSwitch").GetAwaiter();
            }
            catch (KeyNotFoundException e) { Data.LabeledSwitch = false; }
            catch (Exception ex) { Data.LabeledSwitch = false; }

            try
            {
                // The seven loads run one after another, and if one throws the later ones are
                // skipped while earlier assignments stay in place, so the statics can be left
                // partly refreshed when false is returned.
                Data.globalData = await Akavache.BlobCache.LocalMachine.GetObject<GlobalData>("GlobalData").GetAwaiter();
                Data.Produit = await Akavache.BlobCache.LocalMachine.GetObject<List<Operateur>>("Produit").GetAwaiter();
                Data.Localite = await Akavache.BlobCache.LocalMachine.GetObject<List<ListItem>>("Localite").GetAwaiter();
                Data.ModePaiement = await Akavache.BlobCache.LocalMachine.GetObject<List<ModePaiement>>("ModePaiement").GetAwaiter();
                Data.Operateur_Plage_Numero = await Akavache.BlobCache.LocalMachine.GetObject<List<Numero_Operateur>>("Operateur_Plage_Numero").GetAwaiter();
                Data.ModePaiementCommission = await Akavache.BlobCache.LocalMachine.GetObject<List<ModePaiementCommission>>("ModePaiementCommission").GetAwaiter();
                Data.Abonnement_Canal = await Akavache.BlobCache.LocalMachine.GetObject<List<Abonnement_CanalM>>("Abonnement_Canal").GetAwaiter();

                // True only when all seven values came back non-null; an empty list still counts
                // as loaded.
                if (Data.globalData == null ||
                    Data.Produit == null ||
                    Data.Localite == null ||
                    Data.ModePaiement == null ||
                    Data.Operateur_Plage_Numero == null ||
                    Data.ModePaiementCommission == null ||
                    Data.Abonnement_Canal == null)
                    return false;
                else
                    return true;
            }
            catch (KeyNotFoundException e) { return false; }
            catch (Exception ex) { return false; }
        }

        public static async Task<bool> InitUserDataAsync()
        {
            try
            {
                // A thrown error leaves userData at its previous value, while a null entry
                // overwrites it with null before false is returned; InitEvtetixDataAsync treats
                // dataEvtetix the same way.
                Data.userData = await Akavache.BlobCache.LocalMachine.GetObject<UserData>("UserData").GetAwaiter();
                if (Data.userData != null)
                    return true;
                else
                    return false;
            }
            catch (KeyNotFoundException e) { return false; }
            catch (Exception ex) { return false; }
        }

        public static async Task<bool> InitEvtetixDataAsync()
        {
            try
            {
                Data.dataEvtetix = await Akavache.BlobCache.LocalMachine.GetObject<DataEvtetix>("DataEvtetix").GetAwaiter();
                if (Data.dataEvtetix != null)
                    return true;
                else
                    return false;
            }
            catch (KeyNotFoundException e) { return false; }
            catch (Exception ex) { return false; }
        }

        public static bool LabeledSwitch { get; set; } = false;

        #endregion Autre
    }
}
