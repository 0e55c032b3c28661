/*
 * Recruitment promotion data: a PromoTotal summary and a list of PromoItem rows. PromoTotal
 * derives counts and commissions for two levels, N0 and N1. Each amount is a count multiplied by
 * that level's per-unit commission, turned into display text by SeparateurMillier.Separateur.
 * PromoItem extends BaseVM so that IsVisible can notify bindings, and it exposes formatted phone,
 * date and day-count strings plus a colour and a completion flag.
 */
using AppPos.ViewsModels;
using System;
using System.Collections.Generic;

namespace AppPos.Models
{
    class PromotionM
    {
        public PromoTotal Recrutement_Total { get; set; }
        public IEnumerable<PromoItem> ListePromoItem {get;set;}
    }

    public class PromoTotal
    {
        public int NB_N0 { get; set; }
        public int NB_Valide_N0 { get; set; }
        /// <summary>
        /// With NB_N0=10 and NB_Valide_N0=7 this gives 3.
        /// </summary>
        public int NB_Non_Valide_N0 => NB_N0 - NB_Valide_N0;
        public int Commission_N0 { get; set; }
        /// <summary>
        /// With 3 non-validated and Commission_N0=500, this formats 1500.
        /// </summary>
        public string Commission_Non_Valide_N0 => SeparateurMillier.Separateur((NB_N0 - NB_Valide_N0) * Commission_N0);

        
        
        public int Commission_N1 { get; set; }
        public int NB_N1 { get; set; }
        public int NB_N1_VALIDE { get; set; }
        public int NB_Non_Valide_N1 => NB_N1 - NB_N1_VALIDE;
        public string Commission_Non_Valide_N1 => SeparateurMillier.Separateur((NB_N1 - NB_N1_VALIDE) * Commission_N1);

        public string Commission_N0_Total => SeparateurMillier.Separateur(NB_N0 * Commission_N0); 
        public string Commission_N1_Total => SeparateurMillier.Separateur(NB_N1 * Commission_N1);
        public string Commission_N0_Total_Valide => SeparateurMillier.Separateur(NB_Valide_N0 * Commission_N0);
        public string Commission_N1_Total_Valide => SeparateurMillier.Separateur(NB_N1_VALIDE * Commission_N1);
        /// <summary>
        /// Sums both levels before formatting. With NB_N0=10 at 500 and NB_N1=4 at 200, it formats
        /// 5000+800=5800.
        /// </summary>
        public string Commission_Total => SeparateurMillier.Separateur((NB_N0 * Commission_N0) + (NB_N1 * Commission_N1));
        public string Commission_Total_Valide => SeparateurMillier.Separateur((NB_Valide_N0 * Commission_N0) + (NB_N1_VALIDE * Commission_N1));
        /// <summary>
        /// Total minus validated. This equals the sum of the two levels' non-validated amounts:
        /// with 7 of 10 and 1 of 4 validated, it is 5800-(3500+200)=2100.
        /// </summary>
        public string Commission_Total_Non_Valide => SeparateurMillier.Separateur((NB_N0 * Commission_N0) + (NB_N1 * Commission_N1) - ((NB_Valide_N0 * Commission_N0) + (NB_N1_VALIDE * Commission_N1))); 
    }
    public class PromoItem : BaseVM
    {
        private bool isVisible;
        public int ID_Client { get; set; }
        public string Nom { get; set; }
        public long Telephone { get; set; }
        /// <summary>
        /// The long is converted to text before formatting, so a Telephone of 0 is passed as "0".
        /// </summary>
        public string STelephone => FormatNumeroTelephone.FormatNumero(Telephone.ToString());
        public string Adresse { get; set; }
        public string Zone { get; set; }
        public DateTime Create_Date { get; set; }
        public string SCreate_Date => Create_Date.ToString("dd/MM/yy");
        public int NB_Jrs_Sans_Travailler { get; set; }
        public string SNB_Jrs_Sans_Travailler => $"{NB_Jrs_Sans_Travailler} Jrs";
        public long Total_Achat { get; set; }
        public int Commission_N0 { get; set; }
        public int NB_Client_N1 { get; set; }
        public int NB_Client_N1_Valide { get; set; }
        public int Commission_N1 { get; set; }
        public double Attenite_Ojectif { get; set; }
        public int Valider { get; set; }
        public string Image
        {
            get
            {
                if (!Commission_N0.Equals("0"))
                {
                    return "\ue877";
                }
                else
                {
                    return "\ue877";
                }
            }
        }
        public string Couleur
        {
            get
            {
                // Green when any level-0 commission is recorded, otherwise Gray.
                if (Commission_N0 != 0)
                {
                    return "Green";
                }
                else
                {
                    return "Gray";
                }
            }
        }

        public bool Is_Complete
        {
            get
            {
                // Any Valider of 1 or more counts as complete, so 0 gives false and 2 gives true.
                return this.Valider >= 1;
            }
        }

        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                // Notifies through the OnPropertyChanged inherited from BaseVM, on every
                // assignment.
                OnPropertyChanged("IsVisible");
            }
        }
    }
}
