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
        public async static Task<bool >LoadData()
        {
            try
            {
                var I = new App.InPutItem
                {
                    LoadData = true,
                    Version = "3",
                    Country = "",
                    IP = "",
                    ID_Client = ViewsModels.Data.userData.ID_Client
                };



                var response = await ApiCaller.Post(ApiRoutes.PostData, I);

                if (response.IsSuccessStatusCode)
                {
                    using (Stream stream = await response.Content.ReadAsStreamAsync())
                    {
                       

                        using (GZipStream decompressedStream = new GZipStream(stream, CompressionMode.Decompress))
                        {

                            using (StreamReader textReader = new StreamReader(decompressedStream))
                            {
                                string Resultat = await textReader.ReadToEndAsync();

                                var O = JsonConvert.DeserializeObject<App.OutEvtetixItem>(Resultat);


                                if (O.GlobalData.Can_Acces)
                                {
                               
                                    await BlobCache.LocalMachine.InsertObject("GlobalData", O.GlobalData);
                                    await BlobCache.LocalMachine.InsertObject("Localite", O.Localite);
                                    await BlobCache.LocalMachine.InsertObject("Produit", O.Produit);
                                    await BlobCache.LocalMachine.InsertObject("ModePaiement", O.ModePaiement);
                                    await BlobCache.LocalMachine.InsertObject("Operateur_Plage_Numero", O.Operateur_Plage_Numero);
                                    await BlobCache.LocalMachine.InsertObject("ModePaiementCommission", O.ModePaiementCommission);
                                    await BlobCache.LocalMachine.InsertObject("Abonnement_Canal", O.Abonnement_Canal);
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
