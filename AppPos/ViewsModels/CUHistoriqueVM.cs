/*
 * Pages an operations history into date-titled groups and filters them by recharged number for
 * display. Scrolling near the end runs CmdRemainingItemsThresholdReachedAsync, which fetches the
 * page after ID_Dernier_Element from Operation.GetHistorique, cleans message text into Nom,
 * appends one ViewGroup to BackUpOperations and then reapplies the search.
 * PerformOnSearchButtonPressedAsync sets Operations either to a filtered copy of BackUpOperations
 * or to BackUpOperations itself, so the two can be the same collection. Clear resets the cursor
 * and empties the backup before a fresh load. Tapping an item expands it and collapses the one
 * tapped before.
 */
using AppPos.Models;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Xamarin.Forms;

namespace AppPos.ViewsModels
{
    class CUHistoriqueVM : BaseVM
    {
       

        /// <summary>
        /// Paging cursor holding the ID_Element of the last item loaded, cast to long for the next
        /// request; it is 0 after Clear.
        /// </summary>
        public double ID_Dernier_Element;

        public int Page_ID { get; set; }
        public Command OnSearchButtonPressed { get; set; }
        /// <summary>
        /// Set while a page is being fetched so that repeated threshold events do not start
        /// overlapping loads; it is reset after each load and in the catch.
        /// </summary>
        public bool UpdateData;
        public string Titre;
        public string numero_Rechercher;
        public string Numero_Rechercher
        {
            get => numero_Rechercher;
            set
            {
                numero_Rechercher = value;
                OnPropertyChanged("Numero_Rechercher");
            }
        }
        public ObservableCollection<ViewGroup> BackUpOperations { get; set; }
        public ObservableCollection<ViewGroup> operations;

        public ObservableCollection<ViewGroup> Operations
        {
            get => operations;
            set
            {
                operations = value;
                OnPropertyChanged("Operations");
            }
        }

        public Command<object> TapGestureCommand { get; }
        public Command CmdRemainingItemsThresholdReachedCommand { get; set; }

        public CUHistoriqueVM()
        {
          
            OnSearchButtonPressed = new Command(PerformOnSearchButtonPressedAsync);
            CmdRemainingItemsThresholdReachedCommand = new Command(CmdRemainingItemsThresholdReachedAsync);
            TapGestureCommand = new Command<object>(TappedGestureCommandMethod);

        }

        public ItemElementM TappedItem { get; set; }
        /// <summary>
        /// Keeps at most one item expanded: the previous one is hidden first, tapping it again only
        /// closes it, and tapping another opens that one. A parameter that is not an ItemElementM
        /// leaves nothing selected.
        /// </summary>
        void TappedGestureCommandMethod(object obj)
        {
            ItemElementM temp = obj as ItemElementM;
            if (TappedItem != null)
            {
                if (TappedItem.IsVisible)
                {
                    TappedItem.IsVisible = false;
                }
            }

            if (TappedItem == temp)
            {
                TappedItem = null;
            }
            else
            {
                TappedItem = temp;
                if (TappedItem != null) TappedItem.IsVisible = true;
            }
        }
        private async void CmdRemainingItemsThresholdReachedAsync()
        {
            try
            {
                if (!UpdateData)
                {
                    UpdateData = true;
                    List<ItemElementM> Temp = new List<ItemElementM>();
                    var historique = await Operation.GetHistorique(Page_ID, (long)ID_Dernier_Element);

                    // An empty page adds no group and leaves the cursor unchanged.
                    if (historique.Count() > 0)
                    {
                        // Each page becomes one group titled with its first item's Create_Date in
                        // the full date, short time pattern.
                        Titre = historique.FirstOrDefault().Create_Date.ToString("f");
                        foreach (var item in historique)
                        {
                            // Message text is cleaned only for page IDs 1, 2 and 3; items on other
                            // pages keep Nom as returned.
                            if (Page_ID == 1 || Page_ID == 3 || Page_ID == 2)
                            {
                                if(!string.IsNullOrEmpty(item.Message) && !string.IsNullOrWhiteSpace(item.Message))
                                {
                                    // Strips the fixed markers so that Nom holds only the message
                                    // body.
                                    item.Nom = item.Message.Replace("@@Confirmation :", "").Replace("@@ USSD :", "").Replace("@ USSD :", "").Replace("@ @ Echec et solde identique.", "").Replace("@ @ Validé mais solde identique.", "");
                                    //ne pas afficher les montant en espace

                                    if (item.Solde_Client.HasValue)
                                    {
                                        if (item.Solde_SMS.HasValue)
                                        {
                                            // Both the raw SMS balance text and its
                                            // separator-formatted form, with spaces turned to
                                            // commas, are replaced by the formatted client
                                            // balance, so whichever form the message used shows
                                            // the client balance. Nothing changes unless both
                                            // balances have values.
                                            string Solde_ApresStr = SeparateurMillier.Separateur(item.Solde_Client);
                                            string temp_Solde_AvantStr = item.Solde_SMS.ToString();
                                            string Solde_AvantStr = SeparateurMillier.Separateur(item.Solde_SMS).Replace(" ", ",");
                                            item.Nom = item.Nom.Replace(temp_Solde_AvantStr, Solde_ApresStr);
                                            item.Nom = item.Nom.Replace(Solde_AvantStr, Solde_ApresStr);
                                        }
                                    }

                                }
                                
                            }
                            ItemElementM itemElement = new ItemElementM(item.ID_Operateur, item.Montant, item.Quantite, item.NumeroRecharger, item.ID_Element, item.NUM_DOC, item.Nom, Page_ID, item.Create_Date, item.Etat);
                            Temp.Add(itemElement);
                            // After the loop this is the last item's ID, which becomes the start
                            // of the next page.
                            ID_Dernier_Element = item.ID_Element;
                        }

                        if (BackUpOperations == null)
                        {
                            BackUpOperations = new ObservableCollection<ViewGroup>();
                        }
                        BackUpOperations.Add(new ViewGroup(Titre, Temp));
                        // Reapplies the current search so the new page is filtered like the
                        // earlier ones.
                        PerformOnSearchButtonPressedAsync();
                    }
                    UpdateData =  false;
                }
            }
            catch (Exception)
            {
                UpdateData = false;

            }
        }
        public void PerformOnSearchButtonPressedAsync()
        {
            try
            {
                // Filtering starts at three characters; shorter or blank text shows every group.
                // If BackUpOperations is null once the text is long enough, the outer catch
                // swallows the exception and Operations keeps its value.
                if (!string.IsNullOrEmpty(Numero_Rechercher) && !string.IsNullOrWhiteSpace(Numero_Rechercher) &&
                Numero_Rechercher.Length > 2 && BackUpOperations.Count() >0)
                {
                    try
                    {
                        string tit = string.Empty;
                        ObservableCollection<ViewGroup> temp = new ObservableCollection<ViewGroup>();
                        foreach (ViewGroup item in BackUpOperations)
                        {
                            tit = item.GroupTitle;
                            // Contains is case-sensitive, and groups with no match are still added
                            // as empty lists under their title.
                            var res = item.Where(a => a.NumeroRecharger.Contains(Numero_Rechercher)).ToList();
                            ViewGroup g = new ViewGroup(tit, res);
                            temp.Add(g);

                        }

                        Operations = temp;

                    }
                    catch (Exception)
                    {
                        // Assigning the current value keeps the displayed list but raises the
                        // Operations change notification again.
                        Operations = operations;
                    }
                }
                else
                {
                    // Shares the same collection instance, so later Add and Clear calls on the
                    // backup also show in Operations.
                    Operations = BackUpOperations;
                }

            }
            catch (Exception)
            {
            }
        }
        public void Clear()
        {
            ID_Dernier_Element = 0;
            // When Operations references the backup, this empties the displayed list as well.
            BackUpOperations?.Clear();
        }
        /// <summary>
        /// A titled list used as one display group; the base constructor copies the items, so later
        /// changes to the source list do not reach the group.
        /// </summary>
        public class ViewGroup : List<ItemElementM>
        {
            public string GroupTitle { get; set; }
            public ViewGroup(string groupTitle, List<ItemElementM> list) : base(list)
            {
                GroupTitle = groupTitle;
            }
        }
    }
}
