/*
 * Models one transaction row for a Xamarin.Forms list. The constructor copies its arguments, reads
 * ID_Client from Data.userData, and derives the display fields Url, Image and Couleur from
 * ID_Type, ID_Operateur and Etat. SetEtat reruns the Image and Couleur mapping after a state
 * change. Read-only properties format amounts, times and the recharge number, and EnAttente
 * decides per ID_Type which Etat values still count as pending. Only IsVisible raises
 * PropertyChanged; every other setter changes its value without notification.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using AppPos.ViewsModels;
using Xamarin.Forms;

namespace AppPos.Models
{
    public class ItemElementM : INotifyPropertyChanged
    {
        /// <summary>
        /// Layout defaults applied before the constructor body runs; nothing in this class changes
        /// them afterwards.
        /// </summary>
        public string BackgroundColor { get; set; } = "#F0F0F0";
        public double BoxViewHeightRequest { get; set; } = 0.1;
        public bool Show { get; set; } = true;



        /// <summary>
        /// Message fills both NUM_DOC and Message, ID_Vente becomes ID_Element and Numero_Transfert
        /// becomes NumeroRecharger. When Create_Date is null, both Create_Date and Expire_Date take
        /// DateTime.Now, each from its own call.
        /// </summary>
        public ItemElementM(int ID_Operateur, int Montant, int Quantite, string Numero_Transfert, double ID_Vente, string Message, string Nom, int ID_Type, DateTime? Create_Date = null, int? Etat = 0)
        {
            this.ID_Type = ID_Type;
            this.ID_Operateur = ID_Operateur;
            this.Montant = Montant;
            this.ID_Element = ID_Vente;
            this.Quantite = Quantite;
            this.Create_Date = Create_Date ?? DateTime.Now;
            Expire_Date = Create_Date ?? DateTime.Now;
            // Etat defaults to 0 but can still be passed explicitly as null; both store 0 in the
            // property.
            this.Etat = Etat!= null ? (int)Etat : 0;
            NUM_DOC = Message;
            this.Nom = Nom;
            this.Message = Message;
            NumeroRecharger = Numero_Transfert;
            // ID_Client comes from the shared Data.userData at construction time, not from an
            // argument.
            ID_Client = Data.userData.ID_Client;
            
            //ID_Operateur 1 === MTN
            //ID_Operateur 2 === Orange

            //ID_Type 1 === DEPOT
            if (ID_Type == 1 || ID_Type == 3)
            {
                // Any operator other than 1 or 2 falls back to cellcom.png.
                if (ID_Operateur == 1)
                    Url = "mtn.png";
                else if (ID_Operateur == 2)
                    Url = "orange.png";
                else
                    Url = "cellcom.png";

                // Etat here is the nullable parameter, not the property. A null argument matches
                // no case and ends in the final gray branch, the same result as 0.
                if (Etat == 2 || Etat == 3) // PS ANNULE OU ECHEC
                {
                    // Image holds one of three escaped characters, always paired with a colour
                    // name in Couleur.
                    Image = "\ue5c9";
                    Couleur = "Red";
                }
                    
                else if (Etat == 1) // PS VALIDE
                {
                    Image = "\ue877";
                    Couleur = "Green";
                }
                else if (Etat == 5)
                {
                    Image = "\ue877";
                    Couleur = "Gray";
                }
                else
                {
                    Image = "\ue876";
                    Couleur = "Gray";
                }
                    
            }
            //ID_Type 2 === Retrait
            else if (ID_Type == 2 || ID_Type == 4)
            {
                // ID_Type 2 and 4 map the same way: operator 5 gives momo.png and operator 6 gives
                // ormo.png.
                if (ID_Operateur == 5 && ID_Type == 2)
                    Url = "momo.png";
                else if (ID_Operateur == 6 && ID_Type == 2)
                    Url = "ormo.png";
                        
                //retirer
                if (ID_Operateur == 5 && ID_Type == 4)
                    Url = "momo.png";
                else if (ID_Operateur == 6 && ID_Type == 4)
                    Url = "ormo.png";

                // Operator 10 gets logo.png. Any operator other than 5, 6 or 10 leaves Url null in
                // this branch.
                if (ID_Operateur == 10)
                    Url = "logo.png";
                    



                if (Etat == 4)
                {
                    Image = "\ue5c9";
                    Couleur = "Red";
                }
                else if (Etat == 3 || (Etat == 1 && ID_Operateur == 6))
                {
                    Image = "\ue877";
                    Couleur = "Green";
                }
                else if (Etat == 0)
                {
                    Image = "\ue876";
                    Couleur = "Gray";
                }
                else
                {
                    Image = "\ue877";
                    Couleur = "Gray";
                }
                    
            }
            else if (ID_Type == 5)
            {
                //ID_Operateur 1 === ACCESS
                //ID_Operateur 2 === EVASIONS
                //ID_Operateur 3 === ACCESS PLUS
                //ID_Operateur 4 === TOUT CANAL
                //ID_Operateur 5 === EASY TV
                if (ID_Operateur == 1)
                    Url = "Access.png";
                else if (ID_Operateur == 2)
                    Url = "Evasion.png";
                else if (ID_Operateur == 3)
                    Url = "Access_P.png";
                else if (ID_Operateur == 4)
                    Url = "Tout_Canal.png";
                else if (ID_Operateur == 5)
                    Url = "Easy_Tv.png";
                else
                    Url = "Canal.png";
                if (Etat == 0)
                {
                    Image = "\ue876";
                    Couleur = "Gray";
                }
                    
                else if (Etat == 1) // PS VALIDE
                {
                    Image = "\ue877";
                    Couleur = "Green";
                }
                else if (Etat == 2)
                {
                    Image = "\ue5c9";
                    Couleur = "Red";
                }
                else
                {
                    Image = "\ue877";
                    Couleur = "Gray";
                }
                    
            }
            else
            {
                // Every unlisted ID_Type gets the same bonus look, whatever Etat is.
                Url = "bonus.png";
                Image = "\ue877";
                Couleur = "Green";
            }
        }

        /// <summary>
        /// Stores the new state and repeats the constructor's Image and Couleur mapping for a
        /// non-null int. Url is rewritten only in the branch for unlisted types, and no
        /// PropertyChanged event is raised.
        /// </summary>
        public void SetEtat(int Etat)
        {
            this.Etat = Etat;
            
            //ID_Type 1 === DEPOT
            if (ID_Type == 1 || ID_Type == 3)
            {
                if (Etat == 2 || Etat == 3) // PS ANNULE OU ECHEC
                {
                    Image = "\ue5c9";
                    Couleur = "Red";
                }
                    
                else if (Etat == 1) // PS VALIDE
                {
                    Image = "\ue877";
                    Couleur = "Green";
                }
                else if (Etat == 5)
                {
                    Image = "\ue877";
                    Couleur = "Gray";
                }
                else
                {
                    Image = "\ue876";
                    Couleur = "Gray";
                }
                    
            }
            //ID_Type 2 === Retrait
            else if (ID_Type == 2 || ID_Type == 4)
            {
                if (Etat == 4)
                {
                    Image = "\ue5c9";
                    Couleur = "Red";
                }
                else if (Etat == 3 || (Etat == 1 && ID_Operateur == 6))
                {
                    Image = "\ue877";
                    Couleur = "Green";
                }
                else if (Etat == 0)
                {
                    Image = "\ue876";
                    Couleur = "Gray";
                }
                else
                {
                    Image = "\ue877";
                    Couleur = "Gray";
                }
                    
            }
            else if (ID_Type == 5)
            {
                if (Etat == 0)
                {
                    Image = "\ue876";
                    Couleur = "Gray";
                }
                    
                else if (Etat == 1) // PS VALIDE
                {
                    Image = "\ue877";
                    Couleur = "Green";
                }
                else if (Etat == 2)
                {
                    Image = "\ue5c9";
                    Couleur = "Red";
                }
                else
                {
                    Image = "\ue877";
                    Couleur = "Gray";
                }
                    
            }
            else
            {
                // This is the only SetEtat branch that touches Url.
                Url = "bonus.png";
                Image = "\ue877";
                Couleur = "Green";
            }
        }


        public int ID_Client { get; set; }
        public int ID_Type { get; set; }
        public double ID_Element { get; set; }
        /// <summary>
        /// A zero Quantite displays as an empty string instead of 0; any other value goes through
        /// SeparateurMillier.Separateur.
        /// </summary>
        public string LQuantite => Quantite != 0 ? SeparateurMillier.Separateur(Quantite) : "";
        public int Quantite { get; set; }
        /// <summary>
        /// Montant follows the same rule, with zero shown as empty.
        /// </summary>
        public string LMontant => Montant != 0 ? SeparateurMillier.Separateur(Montant) : "";
        public int Montant { get; set; }
        public int ID_Operateur { get; set; }
        public DateTime Create_Date { get; set; }
        public DateTime Expire_Date { get; set; }
        /// <summary>
        /// HH gives a zero-padded 24-hour value, so 9:05 PM reads "21:05". ShortDate uses the
        /// current culture's "g" pattern.
        /// </summary>
        public string date => Create_Date.ToString("HH:mm");
        public string ShortDate => Create_Date.ToString("g");
        public string HeureMinute => Create_Date.ToString("HH:mm:ss");
        /// <summary>
        /// Unpadded, unlike date: 9:05 AM reads "9:5".
        /// </summary>
        public string date1 => $"{Create_Date.TimeOfDay.Hours}:{Create_Date.TimeOfDay.Minutes}";
        public string NUM_DOC { get; set; }
        public string Message { get; set; }
        public string Nom { get; set; }
        public int Etat { get; set; }
        /// <summary>
        /// Types 1 and 3 stay pending unless Etat is 1, 2 or 3, so Etat 5 still counts as pending.
        /// Types 2, 4 and every unlisted type stay pending unless Etat is 3 or 4, so Etat 1 counts
        /// as pending for every operator, including 6. Type 5 is pending only at 0.
        /// </summary>
        public bool EnAttente
        {
            get
            {
                // depot
                if (ID_Type == 1)
                {
                    //msg attente
                    if (Etat != 1 && Etat != 2 && Etat != 3)
                        return true;
                    else
                        return false;
                }
                // retrait
                else if (ID_Type == 2)
                {
                    //msg attente
                    if (Etat != 3 && Etat != 4)
                        return true;
                    else
                        return false;
                }
                // depot transfert
                else if (ID_Type == 3)
                {
                    //msg attente
                    if (Etat != 1 && Etat != 2 && Etat != 3)
                        return true;
                    else
                        return false;
                }
                // retrait transfert
                else if (ID_Type == 4)
                {
                    //msg attente
                    if (Etat != 3 && Etat != 4)
                        return true;
                    else
                        return false;
                }
                // tv
                else if (ID_Type == 5)
                {
                    //msg attente
                    if (Etat == 0)
                        return true;
                    else
                        return false;

                }

                else
                    return Etat != 3 && Etat != 4;
            }
        }
        public string Couleur { get; set; }
        public string Image { get; set; }
        public string Url { get; set; }
        /// <summary>
        /// Neither the constructor nor SetEtat sets these, so they stay null unless assigned from
        /// outside.
        /// </summary>
        public int? Solde_Client { get; set; }
        public int? Solde_SMS { get; set; }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// With no argument, CallerMemberName fills in the calling member's name. IsVisible passes
        /// its name explicitly.
        /// </summary>
        public void OnPropertyChanged([CallerMemberName] string name = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }

        private bool isVisible;

        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged.
        /// </summary>
        public bool IsVisible
        {
            get => isVisible;
            set
            {
                isVisible = value;
                OnPropertyChanged("IsVisible");
            }
        }

        public string NumeroRecharger { get; set; }

        /// <summary>
        /// Returns an empty string for a null or empty number.
        /// </summary>
        public string LNumeroRecharger
        {
            get
            {
                string numfinal = string.Empty;

                // A value accepted by long.TryParse, such as "0612" or "+33", is passed to
                // FormatNumeroTelephone.FormatNumero. Anything else is returned unchanged, for
                // example "06 12" with an inner space or a number longer than 19 digits.
                if (NumeroRecharger != null && NumeroRecharger != "")
                    if (long.TryParse(NumeroRecharger, out long n))
                    numfinal = FormatNumeroTelephone.FormatNumero(NumeroRecharger);
                    else
                    numfinal = NumeroRecharger;

                return numfinal;
            }
        }
    }
}
