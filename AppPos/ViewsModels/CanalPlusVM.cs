/*
 * Drives a subscription screen: active products from Data.Abonnement_Canal, subscriptions due for
 * renewal read from the local Akavache cache, commissions with ID 5 and operations of type 5. Row
 * commands take the tapped Abonnement_A_Renouveller to expand it, dial its phone number or open
 * the renewal popup prefilled with its data, and the popups get LoadDataWithMesssage as their
 * completion callback. The static UpdateData flag, set by OnRefreshAsync and cleared by Dispose,
 * is shared by every instance and keeps the polling loop in Update_ViewAsync running.
 */
using Akavache;
using AppPos.Models;
using AppPos.Service;
using AppPos.Views.Popup;
using Newtonsoft.Json;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Reactive.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    public class CanalPlusVM : BaseVM, IDisposable
    {
        /// <summary>
        /// Static, so Dispose on any instance stops the polling loop for every instance.
        /// </summary>
        public static bool UpdateData; 

        public Command RefreshCommand { get; }
        private IList<DataCommissionEvtetix> liste_Commission;
        public IList<DataCommissionEvtetix> Liste_Commission
        {
            get => liste_Commission;
            set
            {
                liste_Commission = value;
                OnPropertyChanged("Liste_Commission");
            }
        }
        
        /// <summary>
        /// The single expanded row; TappedGestureCommandMethod replaces or clears it.
        /// </summary>
        public Abonnement_A_Renouveller TappedItem { get; set; }
        public IList<ItemElementM> operations;
        public IList<ItemElementM> Operations
        {
            get => operations;
            set
            {
                operations = value;
                OnPropertyChanged("Operations");
            }
        }

        public ICommand NouveauCMD { get; }

        int nb_Produit;
        public int NB_Produit
        {
            get => nb_Produit;
            set
            {
                nb_Produit = value;
                OnPropertyChanged("NB_Produit");
            }
        }

        /// <summary>
        /// Seeded once from Data.dataEvtetix.Solde when the view model is built; later balance changes
        /// reach the view only if something assigns Solde.
        /// </summary>
        private long _Solde = Data.dataEvtetix.Solde;
        public long Solde
        {
            get => _Solde;
            set
            {
                _Solde = value;
                OnPropertyChanged("Solde");
            }
        }


        public CanalPlusVM()
        {
            // GetProduit runs before any command is created; an exception anywhere in this block
            // is swallowed, and the properties assigned after it stay null.
            try
            {
                
                GetProduit();
                RefreshCommand = new Command(() => OnRefreshAsync());

                NouveauCMD = new Command(() => Nouveau());
                TapGestureCommand = new Command<object>(TappedGestureCommandMethod);
                AppelerClient = new Command<object>(AppelerClientCommandMethod);
                RenouvellerAbonnement = new Command<object>(RenouvellerAbonnementCommandMethod);
            }
            catch (Exception)
            {
            }
        }
        public Command<object> TapGestureCommand { get; }
        /// <summary>
        /// Keeps one subscription expanded: the previously tapped one is collapsed, tapping it
        /// again only closes it, and tapping another opens that one.
        /// </summary>
        void TappedGestureCommandMethod(object obj)
        {
            Abonnement_A_Renouveller temp = obj as Abonnement_A_Renouveller;
            if (TappedItem != null)
            {
                if (TappedItem.IsVisible)
                {
                    TappedItem.IsVisible = false;
                }
            }

            if (TappedItem == temp)
            {
                TappedItem = null;
            }
            else
            {
                TappedItem = temp;
                // A tap with a parameter that is not an Abonnement_A_Renouveller makes temp null
                // and opens nothing.
                if (TappedItem != null) TappedItem.IsVisible = true;
            }
        }

        public Command<object> AppelerClient { get; }
        void AppelerClientCommandMethod(object obj)
        {
            Abonnement_A_Renouveller temp = obj as Abonnement_A_Renouveller;
            // Dials only for a subscription whose Telephone holds non-blank text; any failure
            // opening the dialer is swallowed.
            if (temp is not null)
            {
                if (!string.IsNullOrEmpty(temp.Telephone) && !string.IsNullOrWhiteSpace(temp.Telephone))
                {
                    try
                    {
                        // Make Phone Call
                        Xamarin.Essentials.PhoneDialer.Open(temp.Telephone);
                    }
                    catch (ArgumentNullException )
                    {
                    }
                    catch (Xamarin.Essentials.FeatureNotSupportedException)
                    {
                        // Phone Dialer is not supported on this device.
                    }
                    catch (Exception )
                    {
                    }
                }
            }
        }

        public Command<object> RenouvellerAbonnement { get; }
        void RenouvellerAbonnementCommandMethod(object obj)
        {
            Abonnement_A_Renouveller temp = obj as Abonnement_A_Renouveller;
            if (temp is not null)
            {
                // Prefills the renewal popup with the subscription number, phone and names, and
                // passes LoadDataWithMesssage as its callback.
                Views.Popup.NouveauCanalPlus.Show(LoadDataWithMesssage, temp.Numero_Abonnement, temp.Telephone, temp.Noms_Prenoms);
            }
        }

        
        public async Task OnRefreshAsync()
        {
            try
            {
                // Raised before the cache read, so polling is allowed even if the read then fails.
                UpdateData = true;
                // Akavache throws when the key is absent; the catch then leaves the list, its
                // count and the commissions at their previous values.
                LAbonnement_A_Renouveller = await BlobCache.LocalMachine.GetObject<List<Abonnement_A_Renouveller>>("LAbonnement_A_Renouveller");
                NB_Abonnement_A_Renouveller = LAbonnement_A_Renouveller.Count();
                // Commissions are filtered to entry ID 5, the same filter that Update_ViewAsync
                // uses.
                Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 5).ToList();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Only shows the success dialog; it reloads nothing.
        /// </summary>
        public async void LoadDataWithMesssage()
        {
            try
            {
                Views.Popup.MessageDialog.Show(MessageDialogType.Success, "Renouvellement effectué avec success.");
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Clears the shared flag, which ends the Update_ViewAsync loop at its next check.
        /// </summary>
        public void Dispose()
        {
            UpdateData = false;
        }
        private async void Nouveau()
        {
            // Opens the purchase popup with the same success callback.
            Views.Popup.NouveauAchat.Show(LoadDataWithMesssage);
        }

        /// <summary>
        /// Shows operations of type 5, then every 3 seconds polls while items of type 5 are
        /// pending and UpdateData stays true.
        /// </summary>
        async Task Update_ViewAsync()
        {
            try
            {
                Operations = await Operation.GetEvtetixAsync(5);

                Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 5).ToList();

                // Polling starts only if something of type 5 is pending after the first load;
                // otherwise the method ends there.
                int nb_element_en_attente = await Operation.NB_Element_En_AttenteAsync(5);

                bool Verifier = nb_element_en_attente > 0;
                while (Verifier && UpdateData)
                {

                    List<ItemElementM> nouvellesOperations = await Operation.GetEvtetixAsync(5);
                    // The lists are replaced only when Operation.HasUpdateItem reports a change;
                    // otherwise the fetched list is dropped.
                    if (Operation.HasUpdateItem)
                    {
                        Operations.Clear();
                        // Clear empties the old list instances before new ones are assigned, so
                        // anything still holding those instances sees them empty.
                        Liste_Commission.Clear();
                        Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 5).ToList();
                        Operations = nouvellesOperations;
                    }

                    nb_element_en_attente = await Operation.NB_Element_En_AttenteAsync(5);
                    Verifier = nb_element_en_attente > 0;
                    // The 3000 ms wait runs even after the pending count reaches zero, and the
                    // loop exits at the check that follows it; clearing UpdateData likewise takes
                    // effect only once the wait ends.
                    await Task.Delay(3000);
                }
            }
            catch (Exception)
            {
            }
        }
        private List<Abonnement_CanalM> liste_produit;
        public List<Abonnement_CanalM> Liste_Produit
        {
            get => liste_produit;
            set
            {
                liste_produit = value;
                OnPropertyChanged("Liste_Produit");
            }
        }
        private void GetProduit()
        {
            // Only products with Actif true are listed, and NB_Produit mirrors their count.
            Liste_Produit = Data.Abonnement_Canal.Where(c => c.Actif == true).ToList();
            NB_Produit = Liste_Produit.Count();

        }
        private IList<Abonnement_A_Renouveller> _Abonnement_A_Renouveller;
        public IList<Abonnement_A_Renouveller> LAbonnement_A_Renouveller
        {
            get => _Abonnement_A_Renouveller;
            set
            {
                _Abonnement_A_Renouveller = value;
                OnPropertyChanged("LAbonnement_A_Renouveller");
            }
        }
        private int _NB_Abonnement_A_Renouveller;
        public int NB_Abonnement_A_Renouveller
        {
            get => _NB_Abonnement_A_Renouveller;
            set
            {
                _NB_Abonnement_A_Renouveller = value;
                OnPropertyChanged("NB_Abonnement_A_Renouveller");
            }
        }
    }
}
