/*
 * Keeps a local list of agent operations in the LocalMachine blob cache and polls a server route
 * for the state of entries still pending, storing the balance and commission data the server
 * returns alongside it. SetEvtetix adds a new entry at the front of the list and writes the
 * last-operation stamp that IsOnlineAsync reads. UpdateEvtetix loops while pending entries remain.
 * Each pass posts them through Update_Data_Solde_Commission, which decompresses the gzip JSON
 * reply and hands it to Initialisation to merge statuses and drop settled entries older than
 * thirty minutes. A push-message overload of Initialisation merges one entry the same way, and the
 * shared JetonServeur token lets a finished request end the loop's pause early.
 */
using Akavache;
using AppPos.Service;
using AppPos.ViewsModels;
using Xamarin.Forms;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Threading;
using System.Threading.Tasks;
using System.Linq;

namespace AppPos.Models
{
    /// <summary>
    /// Local cache of agent operations, stored in the Akavache LocalMachine blob cache under
    /// "Liste_Evtetix", plus the balance and commission data under "DataEvtetix".
    /// </summary>
    public static class Operation
    {
        /// <summary>
        /// Shared by UpdateEvtetix, which makes a new one before each five-second pause, and
        /// Update_Data_Solde_Commission, which cancels it when a request ends; it is null until the
        /// first pass creates one.
        /// </summary>
        public static CancellationTokenSource JetonServeur;

        private static Object verou = new Object();
        /// <summary>
        /// Cleared at the start of each Initialisation and of Clear, then set when a merge changes
        /// an entry's state or drops an expired entry.
        /// </summary>
        public static bool HasUpdateItem { get; set; } = false;
        /// <summary>
        /// Checked on entry to UpdateEvtetix: a call made while it is true returns at once without
        /// polling.
        /// </summary>
        public static bool IsUpdating { get; set; } = false;
        /// <summary>
        /// Set when the loop starts and again before each request, so it holds the time the last
        /// poll was begun.
        /// </summary>
        public static DateTime LastUpdate = DateTime.Now;

        public static bool VerouPaiement = false;

        public static async Task SetEvtetix(int ID_Operateur, int Montant, int Quantite, string Numero_Transfert, double ID_Vente, string Message, string Nom, int ID_Type, int Etat, DateTime Date, DateTime Expire_Date)
        {
            try
            {
                // Written first with a one-hour lifetime in the cache; IsOnlineAsync treats a
                // stamp younger than an hour as online.
                await Akavache.BlobCache.LocalMachine.InsertObject<DateTime>("Date_Derniere_Operation", DateTime.Now, TimeSpan.FromHours(1));

                // Etat, Date and Expire_Date are not given to the constructor, so the entry's
                // state and dates come from ItemElementM itself.
                ItemElementM NnewElement = new ItemElementM(ID_Operateur, Montant, Quantite, Numero_Transfert, ID_Vente, Message, Nom, ID_Type);

                List<ItemElementM> Liste = new List<ItemElementM>();
                try
                {
                    // When the key is missing, an empty list is stored so later readers find it,
                    // and the new entry goes into that empty list.
                    Liste = await Akavache.BlobCache.LocalMachine.GetObject<List<ItemElementM>>("Liste_Evtetix");
                }
                catch (KeyNotFoundException)
                {
                    await Akavache.BlobCache.LocalMachine.InsertObject<List<ItemElementM>>("Liste_Evtetix", Liste);
                }
                // Index 0 keeps the newest entry first in the stored list.
                Liste.Insert(0, NnewElement);
                await Akavache.BlobCache.LocalMachine.InsertObject<List<ItemElementM>>("Liste_Evtetix", Liste);
                // Written again after the list is saved, this time with no expiry, replacing the
                // one-hour entry written above.
                await Akavache.BlobCache.LocalMachine.InsertObject<DateTime>("Date_Derniere_Operation", DateTime.Now);
            }
            catch (Exception)
            {

            }
        }

       

        /// <summary>
        /// Polls until no entry is pending. Example: with two pending entries, the first pass posts
        /// both; if only one is still pending in the cache afterwards, the next pass posts only
        /// that one, and when a rebuild finds none the loop ends and IsUpdating is cleared.
        /// </summary>
        public static async Task UpdateEvtetix()
        {
            if (!IsUpdating)
            {
                IsUpdating = true;
                LastUpdate = DateTime.Now;

                List<ItemUpdate> LItem = new List<ItemUpdate>();
                try
                {
                    try
                    {
                        // A missing list is created empty and leaves LItem empty, so the loop is
                        // skipped; any other read error is ignored the same way.
                        foreach (var item in (await Akavache.BlobCache.LocalMachine.GetObject<List<ItemElementM>>("Liste_Evtetix")).Where(c => c.EnAttente).ToList())
                        {
                            LItem.Add(new ItemUpdate() { ID_Element = item.ID_Element, ID_Type = item.ID_Type });
                        }
                    }
                    catch (KeyNotFoundException) { await Akavache.BlobCache.LocalMachine.InsertObject<List<ItemElementM>>("Liste_Evtetix", new List<ItemElementM>()); }
                    catch (Exception) { }

                    // A failed cache read during the rebuild also leaves LItem empty and so ends
                    // the loop.
                    while (LItem.Count > 0)
                    {
                        LastUpdate = DateTime.Now;
                        await Update_Data_Solde_Commission(LItem);
                        // A fresh token each pass, made after the request so that its cancelling
                        // (on both success and failure) does not cut the pause short.
                        JetonServeur = new CancellationTokenSource();
                        try
                        {
                            // A cancellation exception from the token is swallowed, and the
                            // pending list is rebuilt from the cache.
                            await Task.Delay(5000, JetonServeur.Token);
                        }
                        catch (Exception) { }
                        // Cleared before the rebuild so each pass posts only the entries pending
                        // now, not ones settled by the last reply.
                        LItem.Clear();
                        try
                        {
                            foreach (var item in (await Akavache.BlobCache.LocalMachine.GetObject<List<ItemElementM>>("Liste_Evtetix")).Where(c => c.EnAttente).ToList())
                            {
                                LItem.Add(new ItemUpdate() { ID_Element = item.ID_Element, ID_Type = item.ID_Type });
                            }
                        }
                        catch (Exception) { }
                    }
                    // Reset here on normal exit and in the catch below, so a later call can start
                    // a new loop.
                    IsUpdating = false;
                }
                catch (Exception)
                {
                    IsUpdating = false;
                }
            }
        }

        /// <summary>
        /// Upadate_Liste_Evtetix set to false stores only the balance and commission data and leaves
        /// the operation list untouched.
        /// </summary>
        public static async Task Update_Data_Solde_Commission(List<ItemUpdate> LEnAttente, bool Upadate_Liste_Evtetix = true)
        {
            // Posts the pending items with the client's ID to the GetEtatEvtetix route; the reply
            // body is gzip-compressed JSON, read whole, deserialized to OutPuEvtetix and passed to
            // Initialisation.
            try
            {
                GetEvtetixImput Input = new GetEvtetixImput();
                Input.ID_Client = Data.userData.ID_Client;
                Input.Element = LEnAttente;


                var response = await Service.ApiCaller.Post<GetEvtetixImput>(Service.ApiRoutes.GetEtatEvtetix, Input);
                // A failed status skips Initialisation and leaves the cache unchanged, but the
                // token below is still cancelled.
                if (response.IsSuccessStatusCode)
                {

                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        using (var gzipStream = new System.IO.Compression.GZipStream(stream,
                            System.IO.Compression.CompressionMode.Decompress))
                        {
                            using (var reader = new System.IO.StreamReader(gzipStream))
                            {
                                string resultat = await reader.ReadToEndAsync();
                                OutPuEvtetix outPuEvtetix = JsonConvert.DeserializeObject<OutPuEvtetix>(resultat);

                                await Initialisation(outPuEvtetix, Upadate_Liste_Evtetix);
                            }
                        }
                    }
                }

                // Cancelling the token cuts short a pause of the polling loop that is running.
                if (JetonServeur != null && !JetonServeur.IsCancellationRequested)
                {
                    JetonServeur.Cancel();
                }
            }
            catch (Exception)
            {
                if (JetonServeur != null && !JetonServeur.IsCancellationRequested)
                {
                    JetonServeur.Cancel();
                }
            }
        }

        public static async Task Initialisation(OutPuEvtetix outPuEvtetix, bool Upadate_Liste_Evtetix = true)
        {
            try
            {
                Operation.HasUpdateItem = false;
                // A null reply throws here, and the catch below leaves the cache as it was.
                await Akavache.BlobCache.LocalMachine.InsertObject<DataEvtetix>("DataEvtetix", outPuEvtetix.dataEvtetix);
                await Data.InitEvtetixDataAsync();
                if (Upadate_Liste_Evtetix)
                {
                    List<ItemElementM> LNEWEvtetix = new List<ItemElementM>();
                    // If the list key is missing this throws and the list is not rewritten, though
                    // the balance data above is already saved.
                    var LESED = await Akavache.BlobCache.LocalMachine.GetObject<List<ItemElementM>>("Liste_Evtetix");
                    // Pending entries are always kept, taking the server's status, message and a
                    // fresh Expire_Date when the reply has the same ID_Element and ID_Type.
                    // Settled entries are kept while Expire_Date is under thirty minutes old: one
                    // with Expire_Date 10:00 is kept at 10:29 and dropped at 10:31.
                    foreach (var Evtetix in LESED)
                    {
                        if (Evtetix.EnAttente)
                        {
                            var EtatNew = outPuEvtetix.ListElement.Where(
                                a => a.ID_Element == Evtetix.ID_Element &&
                                a.ID_Type == Evtetix.ID_Type).FirstOrDefault();
                            if (EtatNew != null)
                            {
                                // Only a real state change sets the flag; a reply repeating the
                                // stored state still refreshes the message and date.
                                if (Evtetix.Etat != EtatNew.Statut)
                                {

                                    Operation.HasUpdateItem = true;
                                }
                                Evtetix.SetEtat(EtatNew.Statut);
                                Evtetix.Message = EtatNew.Message;
                                // Resetting to now makes the thirty-minute keep window count from
                                // when this status arrived.
                                Evtetix.Expire_Date = DateTime.Now;
                            }
                            // Each entry is inserted at the front, so every rewrite reverses the
                            // stored order. GetEvtetixAsync sorts on read.
                            LNEWEvtetix.Insert(0, Evtetix);
                        }
                        else if (DateTime.Compare(Evtetix.Expire_Date.AddMinutes(30), DateTime.Now) > 0)
                        {
                            LNEWEvtetix.Insert(0, Evtetix);
                        }
                        else
                        {
                            Operation.HasUpdateItem = true;
                        }
                    }
                    // The whole stored list is replaced by the rebuilt one.
                    await Akavache.BlobCache.LocalMachine.InsertObject<List<ItemElementM>>("Liste_Evtetix", LNEWEvtetix);
                }
            }
            catch (Exception)
            {
            }
        }

        public static async Task Clear()
        {
            // Keeps only settled entries less than thirty minutes past their Expire_Date. Unlike
            // Initialisation, pending entries are dropped too, and the flag is set only for
            // expired settled ones.
            try
            {
                Operation.HasUpdateItem = false;
                var LESED = await Akavache.BlobCache.LocalMachine.GetObject<List<ItemElementM>>("Liste_Evtetix");
                List<ItemElementM> LNEWEvtetix = new List<ItemElementM>();
                foreach (var Evtetix in LESED)
                {
                    if (!Evtetix.EnAttente)
                    {
                        if (DateTime.Compare(Evtetix.Expire_Date.AddMinutes(30), DateTime.Now) > 0)
                        {
                            // Inserting at the front reverses the stored order, as in
                            // Initialisation.
                            LNEWEvtetix.Insert(0, Evtetix);
                        }
                        else
                        {
                            Operation.HasUpdateItem = true;
                        }
                    }
                }
                await Akavache.BlobCache.LocalMachine.InsertObject<List<ItemElementM>>("Liste_Evtetix", LNEWEvtetix);
            }
            catch (Exception)
            {
            }
        }

        public static async Task<int> NB_Element_En_AttenteAsync(int ID_Type)
        {
            // Counts the current client's pending entries, across all types when ID_Type is 0, or
            // of that one type otherwise.
            try
            {
                var Liste = await Akavache.BlobCache.LocalMachine.GetObject<List<ItemElementM>>("Liste_Evtetix");
                int ID_Client = Data.userData.ID_Client;
                if (ID_Type == 0)
                {
                    return Liste.Where(c => c.ID_Client == ID_Client && c.EnAttente).Count();
                }
                else
                {
                    return Liste.Where(c => c.ID_Client == ID_Client && c.ID_Type == ID_Type && c.EnAttente).Count();
                }
            }
            catch (KeyNotFoundException)
            {
                // A missing list is created empty and counts as zero; any other error also gives
                // zero.
                await Akavache.BlobCache.LocalMachine.InsertObject<List<ItemElementM>>("Liste_Evtetix", new List<ItemElementM>());
                return 0;
            }
            catch
            {
                return 0;
            }

        }

        public static async Task<List<ItemElementM>> GetHistorique(int ID_Type, long? ID_Dernier_Element)
        {
            // Built outside the try, so an error reading Data.userData reaches the caller; a null
            // ID_Dernier_Element is sent as 0.
            EvtetixImputHistorique Input = new EvtetixImputHistorique();
            Input.ID_Client = Data.userData.ID_Client;
            Input.ID_Type = ID_Type;
            Input.ID_Dernier_Element = ID_Dernier_Element.GetValueOrDefault();
            List<ItemElementM> LElement = new List<ItemElementM>();
            try
            {

                // History comes from the server, not the cache, and is not stored; the reply is
                // gzip JSON as in Update_Data_Solde_Commission.
                var response = await Service.ApiCaller.Post<EvtetixImputHistorique>(Service.ApiRoutes.GetHistorique, Input);

                if (response.IsSuccessStatusCode)
                {
                    using (var stream = await response.Content.ReadAsStreamAsync())
                    {
                        using (var gzipStream = new System.IO.Compression.GZipStream(stream,
                            System.IO.Compression.CompressionMode.Decompress))
                        {
                            using (var reader = new System.IO.StreamReader(gzipStream))
                            {
                                string resultat = await reader.ReadToEndAsync();
                                return JsonConvert.DeserializeObject<List<ItemElementM>>(resultat);

                            }
                        }
                    }
                }
                else
                {
                    // A failed status or any error gives an empty list, so callers cannot tell no
                    // history from a failed request.
                    return LElement;
                }
            }
            catch (Exception)
            {

                return LElement;
            }

        }

        public static async Task<bool> IsOnlineAsync()
        {
            // Online means the last-operation stamp is under an hour old: a stamp at 09:15 gives
            // true until 10:15. A missing stamp or read error gives false.
            try
            {
                var Date = await Akavache.BlobCache.LocalMachine.GetObject<DateTime>("Date_Derniere_Operation");
                if (DateTime.Compare(Date.AddHours(1), DateTime.Now) > 0)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (KeyNotFoundException)
            {
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static async Task<List<ItemElementM>> GetEvtetixAsync(int ID_Type)
        {
            List<ItemElementM> Liste_Element = new List<ItemElementM>();
            // Read before the try, so an error reading Data.userData reaches the caller.
            var ID_Client = AppPos.ViewsModels.Data.userData.ID_Client;
            try
            {
                var LST_Evtetix = await Akavache.BlobCache.LocalMachine.GetObject<List<ItemElementM>>("Liste_Evtetix");
                // With ID_Type 0 all types are sorted newest first by Create_Date; for one type
                // the order is by ID_Element, highest first. This fixes the reversed order left by
                // each rewrite.
                if (ID_Type == 0)
                {
                    LST_Evtetix = LST_Evtetix.Where(c => c.ID_Client == ID_Client).OrderByDescending(c => c.Create_Date).ToList();
                }
                else
                {
                    LST_Evtetix = LST_Evtetix.Where(c => c.ID_Client == ID_Client && c.ID_Type == ID_Type).OrderByDescending(c => c.ID_Element).ToList();
                }

                if (LST_Evtetix.Count() > 0)
                {
                    return LST_Evtetix;
                }
                else
                {
                    return new List<ItemElementM>();
                }
            }
            catch (KeyNotFoundException)
            {
                return Liste_Element;
            }
        }

        public static async Task Initialisation(PushData pushData)
        {
            // Same merge as the reply-based overload, but for the one entry named by pushData.I
            // and pushData.T, with state E and message M; the balance data comes from S, TC and
            // DCS.
            try
            {
                Operation.HasUpdateItem = false;
                AppPos.ViewsModels.DataEvtetix dataEvtetix = new ViewsModels.DataEvtetix(pushData.S, pushData.TC, pushData.DCS);
                await Akavache.BlobCache.LocalMachine.InsertObject<DataEvtetix>("DataEvtetix", dataEvtetix);
                await Data.InitEvtetixDataAsync();
                List<ItemElementM> LNEWEvtetix = new List<ItemElementM>();
                if (pushData.I > 0)
                {
                    var LESED = await Akavache.BlobCache.LocalMachine.GetObject<List<ItemElementM>>("Liste_Evtetix");
                    foreach (var Evtetix in LESED)
                    {
                        // The named entry is updated whether or not it is still pending.
                        if (Evtetix.ID_Element == pushData.I && Evtetix.ID_Type == pushData.T)
                        {
                            if (Evtetix.Etat != pushData.E)
                            {

                                Operation.HasUpdateItem = true;
                            }
                            Evtetix.SetEtat(pushData.E);
                            Evtetix.Message = pushData.M;
                            Evtetix.Expire_Date = DateTime.Now;

                            LNEWEvtetix.Insert(0, Evtetix);
                        }
                        else if (Evtetix.EnAttente || DateTime.Compare(Evtetix.Expire_Date.AddMinutes(30), DateTime.Now) > 0)
                        {
                            // Pending entries are kept whatever their age, as in the other
                            // Initialisation.
                            LNEWEvtetix.Insert(0, Evtetix);
                        }
                        else
                        {
                            Operation.HasUpdateItem = true;
                        }
                    }
                    await Akavache.BlobCache.LocalMachine.InsertObject<List<ItemElementM>>("Liste_Evtetix", LNEWEvtetix);
                }

                // Subscribers to "Hi" for List<ItemElementM> get the rebuilt list, in reversed
                // stored order, or an empty list when no entry was named.
                Xamarin.Forms.MessagingCenter.Send<List<ItemElementM>>(LNEWEvtetix, "Hi");
                LNEWEvtetix = null;
            }
            catch (Exception)
            {
            }
        }
    }
}
