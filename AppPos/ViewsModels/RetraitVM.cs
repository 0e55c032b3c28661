/*
 * Withdrawal screen: on construction it loads payment modes, the balance and the return-account
 * settings (numbers, codes, commissions, recipients, minimum amounts) from shared Data. Nouveau
 * opens the NouveauRetrait popup with LoadDataWithMesssage as its callback. That callback confirms
 * success and starts Update_ViewAsync on a pool thread. Update_ViewAsync loads operations and
 * commissions for id 2 and polls every three seconds while operations are pending. The static
 * UpdateData flag gates the polling; Dispose clears it to stop the loop. Row taps expand one
 * operation at a time.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;

using AppPos.Models;
using AppPos.Service;
using AppPos.Views.Popup;

using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class RetraitVM : BaseVM, IDisposable
    {

        /// <summary>
        /// Static, so one flag serves every instance: disposing any RetraitVM stops the polling
        /// started by any other.
        /// </summary>
        public static bool UpdateData = false;



        public Command RefreshCommand;

        /// <summary>
        /// The single expanded operation, or null; the tap handler closes it before opening
        /// another.
        /// </summary>
        ItemElementM TappedItem;

        int nBItem;


        private bool isRefreshing;

        public List<ItemElementM> operations;

        List<ModePaiement> liste_mode;

        /// <summary>
        /// Holds only commissions whose ID is 2, filtered from Data.dataEvtetix.
        /// </summary>
        IList<DataCommissionEvtetix> liste_Commission;

        string Solde;

        string _Numero_Retour_Ormo;
        string _Numero_Retour_Momo;
        string _Code_Retour_Ormo;
        string _Code_Retour_Momo;
        string _Commission_Retour_Ormo;
        string _Commission_Retour_Momo;
        string _Destinataire_Retour_Ormo;
        string _Destinataire_Retour_Momo;
        string _Montant_Minimal_Retour_Ormo;
        string _Montant_Minimal_Retour_Momo;
        bool _IsVisible_Commission_Retour_Momo = false;
        bool _IsVisible_Commission_Retour_Ormo = false;


        /// <summary>
        /// The settings are copied from Data.globalData once; later changes to globalData are not
        /// picked up by this instance.
        /// </summary>
        public RetraitVM()
        {
            RefreshCommand = new Command(() => OnRefreshAsync());

            // Runs before the view binds, so Liste_Mode and NBItem already hold values when the
            // page first reads them.
            GetMode();

            TapGestureCommand = new Command<object>(TappedGestureCommandMethod);
            SSolde = Data.dataEvtetix.SSolde;

            Numero_Retour_Momo = Data.globalData.Numero_RetourMomo;
            Numero_Retour_Ormo = Data.globalData.Numero_Retour_Ormo;
            Commission_Retour_Momo = Data.globalData.Commission_Retour_Momo;
            Commission_Retour_Ormo = Data.globalData.Commission_Retour_Ormo;
            Code_Retour_Momo = Data.globalData.Code_Retour_Momo;
            Code_Retour_Ormo = Data.globalData.Code_Retour_Ormo;
            Destinataire_Retour_Momo = Data.globalData.Destinataire_Retour_Momo;
            Destinataire_Retour_Ormo = Data.globalData.Destinataire_Retour_Ormo;
            Montant_Minimal_Retour_Momo = Data.globalData.Montant_Minimal_Retour_Momo;
            Montant_Minimal_Retour_Ormo = Data.globalData.Montant_Minimal_Retour_Ormo;

        }


        /// <summary>
        /// Same toggle as the search screen: tapping the open row closes it, and tapping another
        /// row closes the old one before opening the new one.
        /// </summary>
        void TappedGestureCommandMethod(object obj)
        {
            var data = obj as ItemElementM;

            if (TappedItem != null && TappedItem.IsVisible) TappedItem.IsVisible = false;
            if (TappedItem == data) { TappedItem = null; return; }
            TappedItem = data;
            if (TappedItem != null) TappedItem.IsVisible = true;
        }

        public Command<object> TapGestureCommand { get; }

        /// <summary>
        /// Contains no await, so it completes synchronously. It sets UpdateData and re-filters
        /// commissions but does not start a new polling loop itself. Any exception, for example
        /// from a missing commission list, is swallowed.
        /// </summary>
        public async Task OnRefreshAsync()
        {
            try
            {
                UpdateData = true;


                Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 2).ToList();

            }
            catch (Exception)
            {

            }
        }




        /// <summary>
        /// Invoked as the NouveauRetrait callback. The success message appears before any data is
        /// reloaded.
        /// </summary>
        public async void LoadDataWithMesssage()
        {
            try
            {

                MessageDialog.Show(MessageDialogType.Success, "Enregistrement effectué avec success.");

                // Must be set before the poller starts, otherwise the while condition fails at
                // once and no polling happens.
                UpdateData = true;

                // Fire-and-forget: the callback returns while the reload and polling continue on a
                // pool thread.
                Task.Run(this.Update_ViewAsync);
            }
            catch (Exception)
            {

            }
        }




        /// <summary>
        /// Exceptions anywhere end the polling silently, and the last shown lists stay as they
        /// were.
        /// </summary>
        private async Task Update_ViewAsync()
        {

            try
            {

                Operations = await Operation.GetEvtetixAsync(2);
                Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 2).ToList();

                int nb_Attenent = await Operation.NB_Element_En_AttenteAsync(2);

                // Example: with 3 pending items the loop starts; once the server reports 0,
                // Verifier becomes false and the loop ends after that pass's delay.
                bool Verifier = (nb_Attenent > 0);

                while (Verifier && UpdateData)
                {
                    // A fresh list is fetched on each pass, but it is applied only when
                    // Operation.HasUpdateItem reports a change.
                    var nouvellesOperations = await Operation.GetEvtetixAsync(2);


                    if (Operation.HasUpdateItem)
                    {

                        // Clears the old lists in place before assigning new ones, so views
                        // holding the old reference see them empty.
                        // The bound lists are replaced on the UI thread; this loop runs on a pool thread.
                        Device.BeginInvokeOnMainThread(() =>
                        {
                            Operations.Clear();
                            Liste_Commission.Clear();
                            Liste_Commission = Data.dataEvtetix.dataCommissionEvtetix.Where(c => c.ID == 2).ToList();
                            Operations = nouvellesOperations;
                        });
                    }

                    nb_Attenent = await Operation.NB_Element_En_AttenteAsync(2);
                    Verifier = (nb_Attenent > 0);

                    // One pass, so one round of requests, about every three seconds while items
                    // are pending and UpdateData stays true.
                    await Task.Delay(3000);
                }



            }
            catch (Exception)
            {




            }



        }



        /// <summary>
        /// Only clears the shared flag; a running poller stops at its next condition check, after
        /// its current delay.
        /// </summary>
        public void Dispose()
        {
            UpdateData = false;


        }



        /// <summary>
        /// Each read returns a new Command wrapping Nouveau.
        /// </summary>
        public ICommand NouveauCMD
        {
            get
            {
                return new Command(Nouveau);
            }

        }


        void Nouveau()
        {
            NouveauRetrait.Show(LoadDataWithMesssage);

        }




        /// <summary>
        /// Select(c =&gt; c).ToList() builds a new list, so changes to Liste_Mode do not alter
        /// Data.ModePaiement.
        /// </summary>
        void GetMode()
        {
            Liste_Mode = Data.ModePaiement.Select(c => c).ToList();
            NBItem = Liste_Mode.Count();
        }

        public int NBItem
        {
            get { return nBItem; }
            set
            {
                nBItem = value;
                OnPropertyChanged("NBItem");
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

        public List<ItemElementM> Operations
        {
            get { return operations; }
            set
            {
                operations = value;
                OnPropertyChanged("Operations");
            }
        }



        public List<ModePaiement> Liste_Mode
        {
            get { return liste_mode; }
            set
            {
                liste_mode = value;
                OnPropertyChanged("Liste_Mode");
            }
        }


        public IList<DataCommissionEvtetix> Liste_Commission
        {
            get { return liste_Commission; }
            set
            {
                liste_Commission = value;
                OnPropertyChanged("Liste_Commission");
            }
        }

        public string SSolde
        {
            get { return Solde; }
            set
            {
                Solde = value;
                OnPropertyChanged("SSolde");
            }
        }

        /// <summary>
        /// Computed on each read from the shared balance, for example -500 gives Red and 0 gives
        /// Black. No change event is raised for it.
        /// </summary>
        public Color Courleur_Solde => Data.dataEvtetix.Solde < 0 ? Color.Red : Color.Black;

        /// <summary>
        /// This and the following return-account properties raise no change event, so they are
        /// meant to be set before binding, as the constructor does.
        /// </summary>
        public string Numero_Retour_Ormo
        {
            get { return _Numero_Retour_Ormo; }

            set
            {
                _Numero_Retour_Ormo = value;
            }
        }

        public string Numero_Retour_Momo
        {
            get { return _Numero_Retour_Momo; }
            set
            {
                _Numero_Retour_Momo = value;
            }
        }

        public string Code_Retour_Ormo
        {
            get { return _Code_Retour_Ormo; }
            set
            {
                _Code_Retour_Ormo = value;
            }
        }

        public string Code_Retour_Momo
        {
            get { return _Code_Retour_Momo; }
            set
            {
                _Code_Retour_Momo = value;
            }
        }

        public string Commission_Retour_Ormo
        {
            get { return _Commission_Retour_Ormo; }
            set
            {
                _Commission_Retour_Ormo = value;
            }
        }

        public string Commission_Retour_Momo
        {
            get { return _Commission_Retour_Momo; }
            set
            {
                _Commission_Retour_Momo = value;
            }
        }

        public string Destinataire_Retour_Ormo
        {
            get { return _Destinataire_Retour_Ormo; }
            set
            {
                _Destinataire_Retour_Ormo = value;
            }
        }

        public string Destinataire_Retour_Momo
        {
            get { return _Destinataire_Retour_Momo; }
            set
            {
                _Destinataire_Retour_Momo = value;
            }
        }

        public string Montant_Minimal_Retour_Ormo
        {
            get { return _Montant_Minimal_Retour_Ormo; }
            set
            {
                _Montant_Minimal_Retour_Ormo = value;
            }
        }

        public string Montant_Minimal_Retour_Momo
        {
            get { return _Montant_Minimal_Retour_Momo; }
            set
            {
                _Montant_Minimal_Retour_Momo = value;
            }
        }

        public bool IsVisible_Commission_Retour_Momo
        {
            get { return _IsVisible_Commission_Retour_Momo; }
            set
            {
                _IsVisible_Commission_Retour_Momo = value;
            }
        }

        public bool IsVisible_Commission_Retour_Ormo
        {
            get { return _IsVisible_Commission_Retour_Ormo; }
            set
            {
                _IsVisible_Commission_Retour_Ormo = value;
            }
        }
    }
}
