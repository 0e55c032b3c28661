/*
 * Profile response models. ProfileM carries the update flags, the product list, subscriptions to
 * renew and clients to follow up. Abonnement_A_Renouveller rows raise change notification only for
 * IsVisible, so a list can show or hide rows in place, and they format the phone number for
 * display. CLient_Relance rows hold raw values and expose read-only formatted strings for phone,
 * creation date and day count.
 */
using AppPos.ViewsModels;
using System;
using System.Collections.Generic;
using System.ComponentModel;

namespace AppPos.Models
{
    /// <summary>
    /// Profile payload; the flags and lists come from the server, while userData and dataEvtetix start
    /// as new instances so they are never null after construction.
    /// </summary>
    public class ProfileM
    {
        public bool Notification { get; set; }
        public bool UPDATE_DATA_POS { get; set; }
        
        public bool UPDATE_DATA_LOCATION { get; set; }
        public bool Update_Evtetix_Pos { get; set; }
        public bool Notifier { get; set; }
        public string Message_Notif { get; set; }
        public List<Operateur> Produit { get; set; }
        public List<Abonnement_A_Renouveller> LAbonnement_A_Renouveller { get; set; }
        public List<CLient_Relance> LCLient_Relance { get; set; }

        public UserData userData = new UserData();
        public DataEvtetix dataEvtetix = new DataEvtetix();
    }

    public class Abonnement_A_Renouveller : INotifyPropertyChanged
    {

        private bool isVisible;

        public string Formule { get; set; }
        public string Numero_Abonnement { get; set; }
        public string Noms_Prenoms { get; set; }
        public string Telephone { get; set; }
        public string Date_FIn { get; set; }
        public string Adresse { get; set; }
        public string Ville { get; set; }
        public int? NB_Jrs { get; set; }
        public string Logo { get; set; }
        
        

        /// <summary>
        /// Show is a plain auto-property with no change notification, unlike IsVisible, so the UI
        /// does not see later changes to it.
        /// </summary>
        public bool Show { get; set; } = true;

        public event PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged([System. Runtime. CompilerServices. CallerMemberName] string name = "") => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                
                    // The event is raised on every assignment, including when the value is the
                    // same.
                    isVisible = value;
                    OnPropertyChanged("IsVisible");
                
            }
        }

        

        public string LTelephone
        {
            get
            {
                string numfinal = string.Empty;

                // A null or empty Telephone gives an empty string.
                if (!string.IsNullOrEmpty(Telephone))
                {
                    long numero;
                    // Only fully numeric values go through FormatNumero. Anything else, such as a
                    // number with spaces or letters, is returned as stored.
                    if (long.TryParse(Telephone, out numero))
                    {
                        numfinal = FormatNumeroTelephone.FormatNumero(Telephone);
                    }
                    else
                    {
                        numfinal = Telephone;

                    }

                }

                return numfinal;
            }

        }




    }
    
    public class CLient_Relance 
    {
        public string Nom_Prenom { get; set; }
        public string Zone { get; set; }
        public long? Num_Tel_1 { get; set; }
        public DateTime Create_Date { get; set; }
        public DateTime? Date_Derniere_Vente { get; set; }
        public int? NB { get; set; }

        /// <summary>
        /// When Num_Tel_1 is null, ToString gives an empty string, and that empty string is passed
        /// to FormatNumero.
        /// </summary>
        public string STelephone => FormatNumeroTelephone.FormatNumero(Num_Tel_1.ToString());
        /// <summary>
        /// Num_Tel_1 must have a value, because reading .Value on a null long? throws
        /// InvalidOperationException.
        /// </summary>
        public long Telephone => Num_Tel_1.Value;
        /// <summary>
        /// Formats as two-digit day, month and year separated by slashes.
        /// </summary>
        public string SCreate_Date => Create_Date.ToString("dd/MM/yy");
        /// <summary>
        /// When NB is 5 this gives "5 Jrs". When NB is null the number is empty and only " Jrs"
        /// remains.
        /// </summary>
        public string SNB_Jrs_Sans_Travailler => $"{NB} Jrs";
        
    }

}
