/*
 * Promotions screen: OnRefresh first restores the follow-up client list and its count from the
 * local cache, then LoadData fetches the client's promotions and totals from the server. LoadData
 * runs on a pool thread and is not awaited. It brackets its work with IsRefreshing so the view's
 * refresh indicator tracks it. Tapping a promotion or invoking PhoneCallCommand opens the phone
 * dialer. Dialer errors are caught and ignored.
 */
using AppPos.Models;
using AppPos.Service;
using AppPos.Views;
using AppPos.Views.Popup;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using Akavache;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class PromotionVM : BaseVM
    {
        private bool isRefreshing;

        /// <summary>
        /// Backing field for Promotion; it is public, but writing it directly raises no change
        /// notification.
        /// </summary>
        public IEnumerable<PromoItem> promotion;

        List<CLient_Relance> _CLient_Relance;
        int _NB_CLient_Relance;

        /// <summary>
        /// Commands are built once here and exposed through get-only or settable properties for
        /// binding.
        /// </summary>
        public PromotionVM()
        {
            TapGestureCommand = new Command<object>(TappedGestureCommandMethod);
            PhoneCallCommand = new Command<string>(PlacePhoneCall);
            RefreshCommand = new Command(OnRefresh);
        }

        public Command RefreshCommand { get; }

        /// <summary>
        /// Ignores anything that is not a PromoItem. It dials the item's Telephone as text, and
        /// every dialer exception is swallowed without feedback.
        /// </summary>
        void TappedGestureCommandMethod(object obj)
        {
            if (obj is PromoItem item)
            {

                try
                {
                    PhoneDialer.Open(item.Telephone.ToString());

                }
                catch (ArgumentNullException anEx)
                {
                    // Number was null or white space
                }
                catch (FeatureNotSupportedException ex)
                {
                    // Phone Dialer is not supported on this device.
                }
                catch (Exception ex)
                {
                    // Other error has occurred.
                }

            }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set
            {
                isRefreshing = value;
                OnPropertyChanged("IsRefreshing");
            }
        }
        public Command<object> TapGestureCommand { get; }

        public Command<string> PhoneCallCommand { get; set; }


        /// <summary>
        /// async void because it is bound to RefreshCommand; any exception, including a missing
        /// cache key, is caught here, and LoadData still runs.
        /// </summary>
        public async void OnRefresh()
        {
            try
            {
              // Reads the follow-up client list from the Akavache local cache; if the key is
              // absent the await throws and the catch starts LoadData.
              var  LCLient_Relance = await BlobCache.LocalMachine.GetObject<List<CLient_Relance>>("LCLient_Relance");
                // Assigning through the property, not the field, raises the change event for the
                // bound list.
                this.LCLient_Relance = LCLient_Relance;

                NB_CLient_Relance = LCLient_Relance.Count();



                // Not awaited: OnRefresh returns before the promotions arrive, and LoadData
                // reports progress through IsRefreshing instead.
                Task.Run( LoadData);

            }
            catch (Exception ex)
            {
                Task.Run(LoadData);
            }
        }

        /// <summary>
        /// Does nothing but toggle IsRefreshing when ID_Client is 0; otherwise it makes one GET
        /// whose outcome is either new data or a warning dialog.
        /// </summary>
        public async Task LoadData()
        {
            IsRefreshing = true;

            if (Data.userData.ID_Client != 0)
            {
                try
                {
                    // The client id is appended to the route as text; for example, id 42 gives
                    // GetPromotion followed by "42".
                    HttpResponseMessage response = await ApiCaller.Get(ApiRoutes.GetPromotion + Data.userData.ID_Client);

                    if (response.IsSuccessStatusCode)
                    {
                        // A successful body is gzip-compressed JSON, so it is decompressed before
                        // it is read as text and parsed.
                        using (var stream = await response.Content.ReadAsStreamAsync())
                        using (var gzip = new GZipStream(stream, CompressionMode.Decompress))
                        using (var reader = new StreamReader(gzip))
                        {
                            string result = await reader.ReadToEndAsync();
                            var data = JsonConvert.DeserializeObject<PromotionM>(result);

                            Promotion = data.ListePromoItem;
                            // Promotion and PromoTotal are both replaced from the same PromotionM,
                            // so the list and its totals stay consistent.
                            PromoTotal = data.Recrutement_Total;

                        }

                    }
                    else if (response.StatusCode == HttpStatusCode.InternalServerError)
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Erreur interne");
                    }
                    else if (response.StatusCode == HttpStatusCode.BadRequest)
                    {
                        // A 400 body is a JSON string literal, so deserializing it as string
                        // removes the quotes before it is shown.
                        string result = await response.Content.ReadAsStringAsync();
                        var data = JsonConvert.DeserializeObject<string>(result);
                        MessageDialog.Show(MessageDialogType.Warning, data);
                    }
                    else
                    {
                        MessageDialog.Show(MessageDialogType.Warning, "Erreur!");
                    }
                }
                catch (Exception)
                {
                    MessageDialog.Show(MessageDialogType.Warning, "Impossible de charger vos informations personnels.");
                }
            }

            // Reached on every path, including the caught exception, so the refresh indicator
            // always stops.
            IsRefreshing = false;
        }




        public IEnumerable<PromoItem> Promotion
        {
            get { return promotion; }
            set
            {
                promotion = value;
                OnPropertyChanged("Promotion");

            }
        }

        public List<CLient_Relance> LCLient_Relance
        {
            get { return _CLient_Relance; }
            set
            {
                _CLient_Relance = value;
                OnPropertyChanged("LCLient_Relance");

            }
        }

        public PromoItem TappedItem { get; set; }
        /// <summary>
        /// Private backing store for PromoTotal; the public property adds the change notification.
        /// </summary>
        PromoTotal _PromoTotal { get; set; }
        public PromoTotal PromoTotal
        {
            get { return _PromoTotal; }
            set
            {
                _PromoTotal = value;
                OnPropertyChanged("PromoTotal");
            }
        }

        public int NB_CLient_Relance
        {
            get { return _NB_CLient_Relance; }
            set
            {
                _NB_CLient_Relance = value;
                OnPropertyChanged("NB_CLient_Relance");
            }
        }

        public void PlacePhoneCall(string number)
        {
            try
            {
                PhoneDialer.Open(number);

            }
            catch (ArgumentNullException anEx)
            {
                // Number was null or white space
            }
            catch (FeatureNotSupportedException ex)
            {
                // Phone Dialer is not supported on this device.
            }
            catch (Exception ex)
            {
                // Other error has occurred.
            }

        }
    }
}
