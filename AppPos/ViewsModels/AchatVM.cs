/*
 * Backs the purchase screen: on construction it loads the active products and their count, and on
 * refresh or after a save it loads the commission rows for the Achat transaction type and polls
 * Operation for pending operations. Polling runs on a pool thread every three seconds while
 * pending items remain and the static UpdateData flag is set. When a fetch reports changes, both
 * the operation list and the commission list are replaced on the UI thread. Unlike AchatStkVM, a
 * refresh here sets UpdateData itself.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AppPos.Models;
using AppPos.Views.Popup;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class AchatVM : BaseVM, IDisposable
    {
        public static bool UpdateData;
        public Command RefreshCommand { get; }
        public System.Windows.Input.ICommand NouveauCMD { get; }

        public Command<object> TapGestureCommand { get; }

        private IList<DataCommissionEvtetix> liste_Commission;
        public IList<ItemElementM> operations;

        private int nb_Produit;
        private List<Operateur> liste_produit;

        /// <summary>
        /// Read once from Data.dataEvtetix when the instance is created, before the constructor
        /// body runs; later changes there are not reflected unless Solde is set.
        /// </summary>
        long _Solde = Data.dataEvtetix.Solde;

        public AchatVM()
        {
            try
            {
                GetProduit();
                RefreshCommand = new Command(() => { OnRefreshAsync(); });

                NouveauCMD = new Command(() => { Nouveau(); });

                TapGestureCommand = new Command<object>(TappedGestureCommandMethod);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Expands the tapped item and collapses the previously expanded one; a second tap on the
        /// same item collapses it and clears TappedItem.
        /// </summary>
        void TappedGestureCommandMethod(object obj)
        {
            ItemElementM itemElement = obj as ItemElementM;
            if (TappedItem != null && TappedItem.IsVisible)
            {
                TappedItem.IsVisible = false;
            }
            if (TappedItem == itemElement)
            {
                TappedItem = null;
                return;
            }
            TappedItem = itemElement;
            if (TappedItem != null) TappedItem.IsVisible = true;
        }

        /// <summary>
        /// Sets UpdateData before loading, so a refresh re-enables polling even after Dispose; the
        /// await lasts until the polling loop ends, and any exception is swallowed.
        /// </summary>
        public async Task OnRefreshAsync()
        {
            try
            {
                UpdateData = true;
                Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == (int)transactionstype.Achat).ToList();
                await Task.Run(Update_ViewAsync);
            }
            catch (Exception)
            {

            }
        }

        /// <summary>
        /// Callback given to NouveauAchat.Show: after the success message it turns polling on and
        /// starts Update_ViewAsync in the background without awaiting it.
        /// </summary>
        public async void LoadDataWithMesssage()
        {
            try
            {
                MessageDialog.Show(MessageDialogType.Success, "Enregistrement effectué avec success.");
                UpdateData = true;
                Task.Run<Task>(Lancer_Update_View);
            }
            catch (Exception)
            {

            }
        }

        public void Dispose()
        {
            UpdateData = false;
        }

        public IList<DataCommissionEvtetix> Liste_Commission
        {
            get => liste_Commission;
            set
            {
                liste_Commission = value;
                OnPropertyChanged(nameof(Liste_Commission));
            }
        }
        public ItemElementM TappedItem { get; set; }
        void Nouveau()
        {
            NouveauAchat.Show(LoadDataWithMesssage);
        }
        /// <summary>
        /// Unlike the stock screen, one fetch is made before the pending count is checked, so
        /// Operations is filled even when nothing is pending.
        /// </summary>
        async Task Update_ViewAsync()
        {
            try
            {
                Operations = await Operation.GetEvtetixAsync((int)transactionstype.Achat);
                Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == (int)transactionstype.Achat).ToList();
                var nb_element_en_attente = await Operation.NB_Element_En_AttenteAsync((int)transactionstype.Achat);
                bool Verifier = nb_element_en_attente > 0;
                while (Verifier && UpdateData)
                {
                    // The result is held here and only published inside the UI-thread callback,
                    // together with the reloaded commission list.
                    var nouvellesOperations = await Operation.GetEvtetixAsync((int)transactionstype.Achat);

                    if (Operation.HasUpdateItem)
                    {
                        // The bound lists are replaced on the UI thread; this loop runs on a pool thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Operations.Clear();
                            Liste_Commission.Clear();
                            Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == (int)transactionstype.Achat).ToList();
                            Operations = nouvellesOperations;
                        });
                    }
                    nb_element_en_attente = await Operation.NB_Element_En_AttenteAsync((int)transactionstype.Achat);
                    Verifier = nb_element_en_attente > 0;
                    // With 3 items that stay pending, each pass costs one fetch, one count and a 3
                    // s wait, and this repeats until the count drops to 0 or UpdateData is
                    // cleared.
                    await Task.Delay(3000);
                }
            }
            catch (Exception)
            {
            }
        }

        public IList<ItemElementM> Operations

        {
            get => operations;
            set
            {
                operations = value;
                OnPropertyChanged(nameof(Operations));
            }
        }
        public int NB_Produit
        {
            get => nb_Produit;
            set
            {
                nb_Produit = value;
                OnPropertyChanged(nameof(NB_Produit));
            }
        }

        public long Solde
        {
            get => _Solde;
            set
            {
                _Solde = value;
                OnPropertyChanged(nameof(Solde));
            }
        }

        /// <summary>
        /// Only products flagged Actif are kept, and NB_Produit is their count, so it is 0 when
        /// none are active.
        /// </summary>
        void GetProduit()
        {
            Liste_Produit = Data.Produit.Where(c => c.Actif).ToList();
            NB_Produit = Liste_Produit.Count();
        }


        public List<Operateur> Liste_Produit
        {
            get => liste_produit;
            set
            {
                liste_produit = value;
                OnPropertyChanged(nameof(Liste_Produit));
            }
        }

        async Task<Task> Lancer_Update_View()
        {
            return Update_ViewAsync();
        }
    }
}
