/*
 * One history row bound to views: numeric amounts with display strings, a formatted date and view
 * settings. Only IsVisible raises a change notification, through BaseVM's OnPropertyChanged, so
 * changes to other properties after binding are not pushed to the view.
 */
using System;

namespace AppPos.ViewsModels
{
    public class operation : BaseVM
    {
        //"ID, Date, Mouvement, Numero, Rang, Montant, Valeur, Livrer, Solde_Porgressif, Sens"

        public string ID { get; set; }

        public string date
        {
            get
            {
                // A null Date gives an empty string; otherwise the pattern yields day, month,
                // two-digit year and 24-hour time, with the current culture's date separator in
                // place of the slashes.
                return Date != null ? ((DateTime)(Date)).ToString("dd/MM/yy HH:mm") : "";
            }
        }

        public DateTime? Date { get; set; }
        public string Mouvement { get; set; }
        public string Numero { get; set; }
        public int Rang { get; set; }
        public long Montant { get; set; }
        /// <summary>
        /// The L-prefixed strings show zero as an empty string instead of passing it to
        /// SeparateurMillier.Separateur.
        /// </summary>
        public string LMontant { get { return Montant == 0 ? "" : SeparateurMillier.Separateur(Montant); } }
        public long Valeur { get; set; }
        public string LValeur { get { return Valeur == 0 ? "" : SeparateurMillier.Separateur(Valeur); } }
        public long Livrer { get; set; }
        public string LLivrer { get { return Livrer == 0 ? "" : SeparateurMillier.Separateur(Livrer); } }
        public long Solde_Porgressif { get; set; }
        public string LSolde_Porgressif { get { return Solde_Porgressif == 0 ? "" : SeparateurMillier.Separateur(Solde_Porgressif); } }
        public int Sens { get; set; }
        public string Operation { get; set; }
        public string Detail { get; set; }
        public string Url { get; set; }
        public string Designation { get; set; }
        public int Etat { get; set; }
        /// <summary>
        /// A separate string member from the long Valeur; the two differ only in case.
        /// </summary>
        public string valeur { get; set; }
        public string Image { get; set; }
        public string Couleur { get; set; }

        private bool isVisible;

        public bool IsVisible
        {
            get
            {
                return isVisible;
            }
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public string BackgroundColor { get; set; } = "#F0F0F0";

        public double BoxViewHeightRequest { get; set; } = 0.1;
        public bool Show { get; set; } = true;
    }
}
