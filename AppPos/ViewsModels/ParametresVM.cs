/*
 * Settings screen commands: each property opens one account-management page by pushing it onto the
 * main page's navigation stack. Zone is a plain pair of an id and a label.
 */
using System;
using System.Windows.Input;

using Xamarin.Forms;
using AppPos.Views;


namespace AppPos.ViewsModels
{
    public class Zone
    {
        public int id { get; set; }
        public string Libelle { get; set; }
    }

    public class ParametresVM :BaseVM
    {
        /// <summary>
        /// Each read of a command property builds a new Command. Its async lambda awaits PushAsync,
        /// so the new page sits above the current one and Back returns here.
        /// </summary>
        public ICommand MofifierProfile
        {
            get
            {
                return new Command(async () =>
                {
                    await AppInstance.MainPage.Navigation.PushAsync(new Modifier_Infos_Personnel());
                });
            }

        }

        public ICommand MofifierMotDePasse
        {
            get
            {
                return new Command(async () =>
                {
                    await AppInstance.MainPage.Navigation.PushAsync(new Modifier_Code_Access());
                });
            }

        }

        public ICommand SupprimerCompte
        {
            get
            {
                return new Command(async () =>
                {
                    await AppInstance.MainPage.Navigation.PushAsync(new Suppression_Compte());
                });
            }

        }

        public ICommand SupprimerLocalisation
        {
            get
            {
                return new Command(async () =>
                {
                    await AppInstance.MainPage.Navigation.PushAsync(new Supprimer_Client_Localisation());
                });
            }

        }


    }
}
