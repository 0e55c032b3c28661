/*
 * Downloads the client's reference data from the main backend and caches it locally with Akavache.
 */
using System;
using System.Threading.Tasks;
using System.IO;
using System.IO.Compression;
using Newtonsoft.Json;
using Akavache;
using System.Reactive.Linq;

namespace AppPos.Service
{
    public static class Tools
    {
        /// <summary>
        /// Posts a load request for the current client to PostData and gunzips the JSON reply. When
        /// access is granted, it stores each section under its own key and then calls
        /// Data.InitGlobalDataAsync. It returns true only when all of these steps succeed.
        /// </summary>
        public async static Task<bool >LoadData()
        {
            try
            {
                var input = new App.InPutItem
                {
                    LoadData = true,
                    Version = "3",
                    Country = "",
                    IP = "",
                    ID_Client = ViewsModels.Data.userData.ID_Client
                };



                var response = await ApiCaller.Post(ApiRoutes.PostData, input);

                // A null response from ApiCaller.Post makes this line throw, which the catch turns
                // into false, as it does for a non-success status.
                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                       

                        using (GZipStream decompressedStream = new GZipStream(stream, CompressionMode.Decompress))
                        {

                            using (StreamReader textReader = new StreamReader(decompressedStream))
                            {
                                string Resultat = await textReader.ReadToEndAsync();

                                var output = JsonConvert.DeserializeObject<App.OutEvtetixItem>(Resultat);


                                // When Can_Acces is false, nothing is cached and the method
                                // returns false, leaving any earlier cached sections in place.
                                if (output.GlobalData.Can_Acces)
                                {
                               
                                    // The sections are written one at a time in this order, so a
                                    // failure partway through leaves the earlier keys updated and
                                    // the later ones unchanged.
                                    await BlobCache.LocalMachine.InsertObject("GlobalData", output.GlobalData);
                                    await BlobCache.LocalMachine.InsertObject("Localite", output.Localite);
                                    await BlobCache.LocalMachine.InsertObject("Produit", output.Produit);
                                    await BlobCache.LocalMachine.InsertObject("ModePaiement", output.ModePaiement);
                                    await BlobCache.LocalMachine.InsertObject("Operateur_Plage_Numero", output.Operateur_Plage_Numero);
                                    await BlobCache.LocalMachine.InsertObject("ModePaiementCommission", output.ModePaiementCommission);
                                    await BlobCache.LocalMachine.InsertObject("Abonnement_Canal", output.Abonnement_Canal);
                                    await ViewsModels.Data.InitGlobalDataAsync();
                                    return true;
                                }
                            }
                        }

                    }
                  


                }

                return false;

            }
            catch (Exception)
            {
                return false;
            }

        }

     }
}
