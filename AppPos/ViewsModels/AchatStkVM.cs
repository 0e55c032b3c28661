/*
 * Backs a stock purchase screen: it exposes the commission rows whose ID is 1 as a bindable list,
 * opens the NouveauAchatStk popup to record a new purchase, and expands or collapses tapped items.
 * After a save, or on a refresh once polling is already enabled, Update_ViewAsync runs on a pool
 * thread. It fetches through Operation every three seconds while items are pending and swaps the
 * list on the UI thread when a fetch reports changes. The static UpdateData flag gates that loop
 * and is shared by every instance, so Dispose on any instance stops them all.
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
    class AchatStkVM : BaseVM, IDisposable
    {
        string Titre;
        /// <summary>
        /// Static, so setting or clearing it affects the polling loop of every AchatStkVM at once;
        /// the loop re-reads it before each pass.
        /// </summary>
        public static bool UpdateData;
        public Command RefreshCommand { get; }
        public System.Windows.Input.ICommand NouveauAchat { get; }

        public Command<object> TapGestureCommand { get; }


        private List<DataCommissionEvtetix> liste_produit;
        private bool isRefreshing;
        private int nb_Produit;
        public int CmdRemainingItemsThreshold;

        bool venteBtnIsEnabled = true;

        public AchatStkVM()
        {
            try
            {
                NouveauAchat = new Command(() => { Nouveau(); });

                RefreshCommand = new Command(() => { OnRefreshAsync(); });

                NB_Produit = Data.Produit.Count();

                TapGestureCommand = new Command<object>(TappedGestureCommandMethod);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Keeps at most one item expanded through this command: tapping the expanded item
        /// collapses it and clears TappedItem, while tapping another collapses the old one and
        /// shows the new one. A parameter that is not an ItemElementM becomes null and just
        /// collapses the current item.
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
        /// The list reload is skipped if a refresh is already flagged, but IsRefreshing is reset
        /// either way so the pull-to-refresh indicator stops; any exception is swallowed.
        /// </summary>
        public async Task OnRefreshAsync()
        {
            try
            {
                if (!IsRefreshing)
                {
                    IsRefreshing = true;
                    Liste_Produit = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 1).ToList();
                }
                IsRefreshing = false;
                // Polling runs only while this screen's UpdateData is set.
                await Task.Run(async () =>
                {
                    if (UpdateData)
                    {
                        await Update_ViewAsync();
                    }
                });
            }
            catch (Exception)
            {
            }
        }
        void Nouveau()
        {
            NouveauAchatStk.Show(LoadDataWithMesssage);
        }


        /// <summary>
        /// Passed to NouveauAchatStk.Show as its callback: it confirms the save, turns polling on
        /// and starts Update_ViewAsync without awaiting it, so the caller returns at once.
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
            // Only clears the static flag; a running loop exits at its next condition check, which
            // can come up to three seconds later because of the delay.
            UpdateData = false;
        }

        async Task Update_ViewAsync()
        {
            try
            {
                Liste_Produit = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 1).ToList();
                // Example: with 2 items pending, each pass fetches, re-counts and waits 3 s, and
                // the loop ends once the count reaches 0 or UpdateData is cleared; with nothing
                // pending at the start, no fetch is made at all.
                var nb_element_en_attente = await Operation.NB_Element_En_AttenteAsync(1);
                bool Verifier = nb_element_en_attente > 0;
                while (Verifier && UpdateData)
                {
                    await Operation.GetEvtetixAsync(1);

                    if (Operation.HasUpdateItem)
                    {
                        // The bound list is replaced on the UI thread; this loop runs on a pool thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Liste_Produit.Clear();
                            Liste_Produit = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 1).ToList();
                        });
                    }

                    nb_element_en_attente = await Operation.NB_Element_En_AttenteAsync(1);
                    Verifier = nb_element_en_attente > 0;
                    await Task.Delay(3000);
                }
                return;
            }
            catch (Exception)
            {
                return;
            }
        }

        /// <summary>
        /// A list of items that also carries a title; the constructor copies the given list's items
        /// into this one.
        /// </summary>
        public class ViewGroup : List<ItemElementM>
        {
            public string GroupTitle { get; set; }
            public ViewGroup(string groupTitle, List<ItemElementM> list) : base(list)
            {
                GroupTitle = groupTitle;
            }
        }

        public List<DataCommissionEvtetix> Liste_Produit

        {
            get => liste_produit;
            set
            {
                liste_produit = value;
                OnPropertyChanged(nameof(Liste_Produit));
            }
        }
        public ItemElementM TappedItem { get; set; }
        public bool VenteBtnIsEnabled
        {
            get => venteBtnIsEnabled;
            set
            {
                venteBtnIsEnabled = value;
                OnPropertyChanged(nameof(VenteBtnIsEnabled));
            }
        }
        public bool IsRefreshing

        {
            get => isRefreshing;
            set
            {
                isRefreshing = value;
                OnPropertyChanged(nameof(IsRefreshing));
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

        /// <summary>
        /// Private backing store that is itself an auto-property; Code_Acces adds change
        /// notification on top of it.
        /// </summary>
        string _Code_Acces { get; set; }
        public string Code_Acces
        {
            get => _Code_Acces;
            set
            {
                _Code_Acces = value;
                OnPropertyChanged(nameof(Code_Acces));
            }
        }

        /// <summary>
        /// Wraps Update_ViewAsync so it can be handed to Task.Run&lt;Task&gt;; the inner task is
        /// returned rather than awaited.
        /// </summary>
        async Task<Task> Lancer_Update_View()
        {
            return Update_ViewAsync();
        }
    }
}
