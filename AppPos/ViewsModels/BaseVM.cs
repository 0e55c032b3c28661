/*
 * Base for the view models: it raises PropertyChanged so bound views refresh and gives access to
 * the running App.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AppPos.Models;
using AppPos.Views.Popup;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    public class BaseVM : INotifyPropertyChanged
    {
        public App AppInstance => App.Current as App;

       

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName fills in the calling member's name when name is omitted; the view
        /// models here pass nameof explicitly from their setters.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
