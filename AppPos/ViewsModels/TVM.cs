/*
 * Holds ten text values and two visibility flags for a view model derived from BaseVM, with the
 * text values read once from Data.globalData when the object is built. Each value comes in a Momo
 * and an Ormo variant, for Numero, Code, Commission, Destinataire and Montant_Minimal. The values
 * are a snapshot, so a later change in Data.globalData does not reach an existing instance unless
 * a setter is called again. The setters here only store the value and raise no notification
 * themselves.
 */
namespace AppPos.ViewsModels
{
    public class TVM : BaseVM
    {
        private string _Numero_Retour_Ormo;
        private string _Numero_Retour_Momo;
        private string _Code_Retour_Ormo;
        private string _Code_Retour_Momo;
        private string _Commission_Retour_Ormo;
        private string _Commission_Retour_Momo;
        private string _Destinataire_Retour_Ormo;
        private string _Destinataire_Retour_Momo;
        private string _Montant_Minimal_Retour_Ormo;
        private string _Montant_Minimal_Retour_Momo;

        /// <summary>
        /// The constructor does not set these two flags, so both start false until a caller assigns
        /// them.
        /// </summary>
        private bool _IsVisible_Commission_Retour_Momo;
        private bool _IsVisible_Commission_Retour_Ormo;


        
        /// <summary>
        /// Copies each Data.globalData entry into its matching property, Momo before Ormo in each
        /// pair. The order has no effect because no setter reads another property.
        /// Numero_Retour_Momo is read from Numero_RetourMomo, which has no underscore, unlike its
        /// Ormo partner.
        /// </summary>
        public TVM()
        {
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
        /// Returns exactly what was last stored, which is null if Data.globalData held null at
        /// construction, since nothing here trims or checks the value.
        /// </summary>
        public string Numero_Retour_Ormo
        {
            get
            {
            return _Numero_Retour_Ormo;
            }
            set
            {
                _Numero_Retour_Ormo = value;
            }
        }
        public string Numero_Retour_Momo
        {
            get
            {
                return _Numero_Retour_Momo;
            }
            set
            {
                _Numero_Retour_Momo = value;
            }
        }
         public string Code_Retour_Ormo
        {
            get
            {
            return _Code_Retour_Ormo;
            }
            set
            {
                _Code_Retour_Ormo = value;
            }
        }
        public string Code_Retour_Momo
        {
            get
            {
            return _Code_Retour_Momo;
            }
            set
            {
                _Code_Retour_Momo = value;
            }
        }    
         public string Commission_Retour_Ormo
        {
            get
            {
            return _Commission_Retour_Ormo;
            }
            set
            {
                _Commission_Retour_Ormo = value;
            }
        }
        public string Commission_Retour_Momo
        {
            get
            {
            return _Commission_Retour_Momo;
            }
            set
            {
                _Commission_Retour_Momo = value;
            }
        }   



        public string Destinataire_Retour_Ormo
        {
            get
            {
            return _Destinataire_Retour_Ormo;
            }
            set
            {
                _Destinataire_Retour_Ormo = value;
            }
        }
        public string Destinataire_Retour_Momo
        {
            get
            {
            return _Destinataire_Retour_Momo;
            }
            set
            {
                _Destinataire_Retour_Momo = value;
            }
        }   

            /// <summary>
            /// Kept as text because the property does no parsing, so an empty or non-numeric string
            /// is stored and returned unchanged.
            /// </summary>
            public string Montant_Minimal_Retour_Ormo
        {
            get
            {
            return _Montant_Minimal_Retour_Ormo;
            }
            set
            {
                _Montant_Minimal_Retour_Ormo = value;
            }
        }
        public string Montant_Minimal_Retour_Momo
        {
            get
            {
            return _Montant_Minimal_Retour_Momo;
            }
            set
            {
                _Montant_Minimal_Retour_Momo = value;
            }
        }   



          //la visibilité de la commission
        public bool IsVisible_Commission_Retour_Momo
        {
            get
            {
            return _IsVisible_Commission_Retour_Momo;
            }
            set
            {
                _IsVisible_Commission_Retour_Momo = value;
            }
        }
        /// <summary>
        /// Like its Momo partner, this flag is independent of the Commission text: setting the
        /// commission string does not change it, and setting the flag does not change the string.
        /// </summary>
        public bool IsVisible_Commission_Retour_Ormo
        {
            get
            {
            return _IsVisible_Commission_Retour_Ormo;
            }
            set
            {
                _IsVisible_Commission_Retour_Ormo = value;
            }
        }
    }
}
