/*
 * Backs the app shell: it exposes the user's Activer_Pos and Activer_Depot flags for binding and a
 * close command that asks for confirmation before ending the process.
 */
using AppPos.Views.Popup;
using Akavache;
using System;
using System.Diagnostics;
using System.Reactive;
using System.Windows.Input;
using Xamarin.Forms;
using System.Reactive.Linq;

namespace AppPos.ViewsModels
{
    class AppShellVM : BaseVM
    {
        bool _Activer_Pos;
        bool _Activer_Depot;
        public AppShellVM()
        {
            // Copied once at construction from Data.userData, so the shell does not see later
            // changes to those values.
            Activer_Pos = Data.userData.Activer_Pos;
            Activer_Depot = Data.userData.Activer_Depot;
        }

        /// <summary>
        /// Builds a new Command on every read of the property.
        /// </summary>
        public ICommand CloseAppCmd => new Command(CloseApp);

        void CloseApp()
        {
            MessageDialog.Show(MessageDialogType.Confirmation, "Voulez vous vous déconnecter de l'application?", true, OKAction,CancelAction);
        }

        public bool Activer_Pos
        {
            get=> _Activer_Pos;
            set
            {
                _Activer_Pos = value;
                OnPropertyChanged(nameof(Activer_Pos));
            }
        }
        public bool Activer_Depot
        {
            get => _Activer_Depot;
            set
            {
                _Activer_Depot = value;
                OnPropertyChanged(nameof(Activer_Depot));
            }
        }
        void CancelAction()
        {

        }
        /// <summary>
        /// Stores a time two days before now under Date_Derniere_Operation in Akavache's
        /// LocalMachine cache, then kills the process; each catch also kills it, so the app ends
        /// whether or not the write succeeds.
        /// </summary>
        async void OKAction()
        {
            try
            {
                await BlobCache.LocalMachine.InsertObject("Date_Derniere_Operation", DateTime.Now.AddDays(-2));
                Process.GetCurrentProcess().Kill();
            }
            catch (System.Collections.Generic.KeyNotFoundException)
            {
                Process.GetCurrentProcess().Kill();
            }
            catch (Exception)
            {
                Process.GetCurrentProcess().Kill();
            }
        }
    }
}
