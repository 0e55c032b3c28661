/*
 * Drives the app in-process against the shared server state to check the operation flows: mode-5
 * payments, commission recovery, TV subscriptions, settling by push and by polling, and the
 * per-type history pages. Most tests log in on a fresh phone, act through Home's popups with the
 * Harness helpers, then change or settle the matching server operation and wait for the view model
 * to follow. Tests that set SettleDelay to infinite end with SettleAll in a finally, so the next
 * test finds no unsettled operations and the normal delay. Server agents and operations outlive
 * each test, so changed agent fields are put back afterwards.
 */
using AppPos.Models;
using AppPos.ViewsModels;
using AppPos.Views;
using AppPos.Views.Popup;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static AppPos.Tests.Harness;

namespace AppPos.Tests
{
    /// <summary>J9–J13: payment, commission recovery, TV subscription, settling, per-type pages.</summary>
    public class OperationTests
    {
        [Fact]
        public async Task Payment_mode_5_goes_pending_then_settles_and_credits_the_balance()
        {
            var home = await LoggedIn();
            var vm = Ui(() => (HomeVM)home.BindingContext);
            // With an infinite settle delay the operation stays pending until this test calls
            // State.Settle itself.
            State.SettleDelay = Timeout.InfiniteTimeSpan;
            try
            {
                // Agent 1 is the default login (Harness.Agent), so this is the balance the payment
                // should raise.
                long before = State.AgentById(1).Solde;
                var op = await Pay(home, "660123456", "10000");
                Assert.Equal(0, op.Etat);
                // A fresh operation is pending (Etat 0) in the server answer and must show as
                // pending in Home's list first.
                await Until(() => vm.Operations?.Any(o => o.ID_Element == op.ID_Element && o.EnAttente) == true);
                // The settle result reaches the app as a push, so the test waits for the app's hub
                // connection before settling.
                await Until(() => State.Hub.ConnectionCount(1) > 0);

                State.Settle(op.ID_Element, true);
                // A settled type-2 payment reaches Etat 3, which Operation_states_per_type maps to
                // green and not pending.
                await Until(() => vm.Operations?.Any(o => o.ID_Element == op.ID_Element && o.Etat == 3) == true);
                Assert.Equal(before + 10000, State.AgentById(1).Solde);
                // The view model shows the balance formatted with thousand separators, so the
                // formatted value is compared, not the number.
                await Until(() => vm.Solde == SeparateurMillier.Separateur(before + 10000));
            }
            finally { SettleAll(); }
        }

        [Fact]
        public async Task Payment_shows_the_return_numbers_and_another_mode_dials_the_ussd_code()
        {
            var home = await LoggedIn();
            Tap(HomeAction(home, "Paiement"));
            var popup = await Popup<NouveauRetrait>();
            // The return numbers and codes are spans of formatted labels, so every span text of
            // every label is collected.
            var retours = Ui(() => Descendants(popup).OfType<Label>().SelectMany(l => l.FormattedText?.Spans.Select(s => s.Text) ?? new string[0]).ToList());
            var g = State.GlobalData;
            foreach (var shown in new[] { g.Numero_Retour_Ormo, g.Code_Retour_Ormo, g.Numero_RetourMomo, g.Code_Retour_Momo, g.Destinataire_Retour_Momo })
                Assert.Contains(shown, retours);

            // No mode is chosen here, unlike Pay, so the popup keeps its default mode, which dials
            // a USSD code instead of calling the server.
            Type(popup, "Numéro du retrait ... ", "620123456");
            Type(popup, "Montant ... ", "10000");
            Click(Field<Button>(popup, "OkBtn"));
            Assert.Contains("Orange Money", await Dialog());
            await Until(() => StandIn.Opened.Contains("Launcher: tel:*144*6*479790*10000#"));
            // The default mode creates no type-2 operation on the server for this number.
            Assert.DoesNotContain(State.Operations, o => o.ID_Type == 2 && o.ID_Client == 1 && o.NumeroRecharger == "620123456");
        }

        [Fact]
        public async Task Commission_recovery_moves_the_commission_to_the_balance_then_none_is_left()
        {
            var home = await LoggedIn();
            var agent = State.AgentById(1);
            // Kept so the finally block can restore the shared agent for later tests.
            long solde = agent.Solde; int commission = agent.Total_Commission;
            try
            {
                var frame = CommissionFrame(home);
                // The commission frame opens the recovery popup on a double tap (the tap
                // recognizer needing 2 taps).
                Tap(frame, 2);
                var popup = await Popup<Recuperer_Commission>();
                // The whole commission is recovered, so afterwards Total_Commission is 0 and the
                // balance rises by that amount.
                Type(popup, "Montant ... ", commission.ToString());
                Type(popup, "Code d'acces", AgentCode);
                Click(popup, "Enregistrer");
                // Dialog taps OK on the confirmation, which is what sends the recovery.
                Assert.Contains("Confirmez", await Dialog());
                await Until(() => agent.Total_Commission == 0);
                Assert.Equal(solde + commission, agent.Solde);
                var vm = Ui(() => (HomeVM)home.BindingContext);
                await Until(() => vm.Solde == SeparateurMillier.Separateur(solde + commission) && vm.CommissionA == SeparateurMillier.Separateur(0));
                await Until(() => Popups().Count == 0);

                // With no commission left, the same double tap shows a message instead of the
                // popup.
                Tap(frame, 2);
                Assert.Equal("Vous n'avez pas de commission disponible.", await Dialog());
            }
            finally { agent.Total_Commission = commission; agent.Solde = solde; }
        }

        [Fact]
        public async Task Tv_subscription_looks_up_the_holder_confirms_and_settles()
        {
            var home = await LoggedIn();
            State.SettleDelay = Timeout.InfiniteTimeSpan;
            try
            {
                Tap(HomeAction(home, "Canal +"));
                var popup = await Popup<NouveauCanalPlus>();
                // Package 1 is an ordinary package; Tv_subscription_errors_are_shown shows that
                // number 20000000000001 needs the EASY TV one instead.
                ChoosePackage(popup, 1);
                Type(popup, "Numéro réabonnement ... ", "10000000000001");
                Type(popup, "Nom et Prénom ...", "BARRY MAMADOU");
                Type(popup, "Téléphone abonné ... ", "620123456");
                Type(popup, "Code d'acces", AgentCode);
                Click(popup, "Enregistrer");
                // The confirmation comes after the holder lookup and shows the holder's name and
                // the subscription end date as dd/MM/yyyy.
                var confirm = await Dialog();
                Assert.Contains("BARRY MAMADOU", confirm);
                Assert.Contains(State.Abonne("10000000000001").Date_Fin.ToString("dd/MM/yyyy"), confirm);

                // The server records the subscription as a type-5 operation; the latest unsettled
                // one with this number is taken.
                var op = await Until(() => State.Operations.LastOrDefault(o => o.ID_Type == 5 && o.NumeroRecharger == "10000000000001" && !o.Settled));
                var vm = Ui(() => (HomeVM)home.BindingContext);
                await Until(() => vm.Operations?.Any(o => o.ID_Element == op.ID_Element && o.EnAttente) == true);
                await Until(() => State.Hub.ConnectionCount(1) > 0);
                State.Settle(op.ID_Element, true);
                // For type 5 a successful settle is Etat 1, not the Etat 3 of payments.
                await Until(() => vm.Operations?.Any(o => o.ID_Element == op.ID_Element && o.Etat == 1) == true);
            }
            finally { SettleAll(); }
        }

        [Fact]
        public async Task Canal_page_lists_the_renewals_renews_prefilled_and_calls()
        {
            await LoggedIn();
            var canal = await Open<Canal>("Canal +");
            var vm = Ui(() => (CanalPlusVM)canal.BindingContext);
            var expected = new[] { "20000000000001", "10000000000001", "10000000000002" };
            // Three subscriptions are due for renewal in the seeded server data; the order is
            // ignored by sorting both sides.
            await Until(() => vm.LAbonnement_A_Renouveller?.Select(a => a.Numero_Abonnement).OrderBy(n => n).SequenceEqual(expected.OrderBy(n => n)) == true);
            var tab = Find<Xamarin.CommunityToolkit.UI.Views.TabViewItem>(canal, t => t.Text == "A Renouveller");
            Assert.Equal("3", Ui(() => tab.BadgeText));

            var list = Find<CollectionView>(tab);
            var row = Ui(() => vm.LAbonnement_A_Renouveller.First(a => a.Numero_Abonnement == "10000000000001"));
            // The CollectionView makes no cells here, so the row is built from its ItemTemplate,
            // parented to the list and bound to the renewal, as a shown cell would be.
            var cell = Ui(() => { var v = (View)list.ItemTemplate.CreateContent(); v.Parent = list; v.BindingContext = row; return v; });
            TapText(cell, "Appeler");
            Assert.Contains("PhoneDialer: " + row.Telephone, StandIn.Opened);

            TapText(cell, "Renouveller");
            var popup = await Popup<NouveauCanalPlus>();
            // Renewing opens the subscription popup with the subscriber number and name of the row
            // already filled in.
            Assert.Equal("10000000000001", Ui(() => popup.FindByName<UserControls.ContactPicker>("NumeroAbonnement").Value));
            Assert.Equal(row.Noms_Prenoms, Ui(() => popup.FindByName<UserControls.ImageEntry>("NomAbonne").Value));
            await Close(popup);
        }

        [Fact]
        public async Task Pending_operations_settle_by_push_and_by_polling_and_notifications_show()
        {
            var home = await LoggedIn();
            var vm = Ui(() => (HomeVM)home.BindingContext);
            State.SettleDelay = Timeout.InfiniteTimeSpan;
            try
            {
                var first = await Pay(home, "660123456", "10000");
                await Until(() => State.Hub.ConnectionCount(1) > 0);
                // A notification pushed over the hub is shown as a dialog of the form "title :
                // message".
                State.PostNotification(1, "Info", "Message du jour");
                Assert.Equal("Info : Message du jour", await Dialog());

                // A failed settle shows a failure dialog and gives the payment Etat 4.
                State.Settle(first.ID_Element, false);
                Assert.Contains("a échoué", await Dialog());
                await Until(() => vm.Operations?.Any(o => o.ID_Element == first.ID_Element && o.Etat == 4) == true);

                var second = await Pay(home, "660123457", "20000");
                await Until(() => State.Hub.ConnectionCount(1) > 0);
                // Dropping every hub connection stops push; moving to another tab and back to Home
                // gives the app the chance to poll.
                State.Hub.AbortAll();
                await Open<AchatsStk>("Client");
                await Open<Home>("Rapport");
                State.Settle(second.ID_Element, true);
                // Nothing is connected when the second payment settles, so the Etat 3 awaited next
                // can only come from polling.
                Assert.Equal(0, State.Hub.ConnectionCount(1));
                await Until(() => vm.Operations?.Any(o => o.ID_Element == second.ID_Element && o.Etat == 3) == true);
                // After the settle the shown balance must match the server's current balance for
                // agent 1.
                await Until(() => vm.Solde == SeparateurMillier.Separateur(State.AgentById(1).Solde));
            }
            finally { SettleAll(); }
        }

        [Fact]
        public async Task Per_type_pages_show_their_tile_and_history_page_by_page_with_a_filter()
        {
            await LoggedIn();
            State.SettleDelay = Timeout.InfiniteTimeSpan;
            // 22 type-2 operations numbered 660550000 to 660550021 (i = 1 gives "66055" + "0001" =
            // 660550001), more than one 20-item history page.
            for (int i = 0; i < 22; i++) Seed(2, "66055" + i.ToString("0000"));
            // One operation each for types 1, 3, 4 and 5, so every tab has history; type 5 uses a
            // subscription number.
            foreach (var type in new[] { 1, 3, 4, 5 }) Seed(type, type == 5 ? "10000000000003" : "660123456");
            // Seeding left them pending; settling them all also puts the settle delay back to 2
            // seconds.
            SettleAll();
            // Each tab title is paired with the operation type its page shows.
            foreach (var (tab, type) in new[] { ("Client", 1), ("PDV", 3), ("Canal +", 5), ("Dépôts", 4), ("Paiements", 2) })
            {
                var page = await Open<ContentPage>(tab);
                var tiles = Ui(() => ((IEnumerable<DataCommissionEvtetix>)Descendants(page).OfType<CollectionView>().First().ItemsSource).ToList());
                // Each per-type page has a single tile, whose ID is its type.
                Assert.Equal(type, Assert.Single(tiles).ID);
                var history = Find<UserControls.CUHistorique>(page);
                var hvm = Ui(() => (CUHistoriqueVM)history.BindingContext);
                // The expected history is every agent-1 operation of this type on the server,
                // newest ID first, including any left by earlier tests.
                var ids = State.Operations.Where(o => o.ID_Client == 1 && o.ID_Type == type).OrderByDescending(o => o.ID_Element).Select(o => (double)o.ID_Element).ToList();
                // The first page holds the 20 newest.
                await Until(() => hvm.Operations?.SelectMany(g => g).Select(o => o.ID_Element).SequenceEqual(ids.Take(20)) == true);
                if (type != 2) continue;

                var list = Find<CollectionView>(history);
                // Reaching the remaining-items threshold loads the next page, after which the
                // whole expected list is shown.
                Ui(() => list.SendRemainingItemsThresholdReached());
                await Until(() => hvm.Operations?.SelectMany(g => g).Select(o => o.ID_Element).SequenceEqual(ids) == true);
                // The search filters the loaded history by number, leaving only the one seeded as
                // 660550001.
                Ui(() => Find<SearchBar>(history).Text = "660550001");
                Assert.Equal(new[] { "660550001" }, Ui(() => hvm.Operations.SelectMany(g => g).Select(o => o.NumeroRecharger).ToArray()));
            }
        }

        [Theory]
        [InlineData("62012345", "10000", "Le format du numero est incorrect!")]
        [InlineData("650123456", "10000", "Le numéro renseigné ne correspond à aucun mode de paiement.")]
        [InlineData("6A0123456", "10000", "Le numéro renseigné ne correspond à aucun mode de paiement.")]
        [InlineData("660123456", "500", "Mauvaise requette!")]
        public async Task Payment_errors_are_shown(string number, string amount, string message)
        {
            var home = await LoggedIn();
            Tap(HomeAction(home, "Paiement"));
            var popup = await Popup<NouveauRetrait>();
            Type(popup, "Numéro du retrait ... ", number);
            Type(popup, "Montant ... ", amount);
            Click(Field<Button>(popup, "OkBtn"));
            var text = await Dialog();
            // Some inputs pass the popup's own checks and get a confirmation first; Dialog
            // confirms it, and the error then comes in a second dialog, as for amount 500.
            Assert.Equal(message, text.StartsWith("Confirmation") ? await Dialog() : text);
            await Close(popup);
        }

        [Theory]
        [InlineData("999999999", AgentCode, "Le montant saisi est supérieur à la commission.")]
        [InlineData("1000", "9999", "Vous avez indiqué un code incorrect!")]
        public async Task Commission_errors_are_shown(string amount, string code, string message)
        {
            var home = await LoggedIn();
            // Double tap, as in the commission recovery test.
            Tap(CommissionFrame(home), 2);
            var popup = await Popup<Recuperer_Commission>();
            Type(popup, "Montant ... ", amount);
            Type(popup, "Code d'acces", code);
            Click(popup, "Enregistrer");
            // An amount above the commission and a wrong access code each end in a message dialog.
            Assert.Equal(message, await Dialog());
            await Close(popup);
        }

        [Theory]
        [InlineData(0, "10000000000001", AgentCode, "Vous devez choisir une formule d'abonnement!")]
        [InlineData(1, "10000000000009", AgentCode, "Echec : Numéro d'abonné inconnu.")]
        [InlineData(1, "20000000000001", AgentCode, "Ce numéro est un décodeur EASY TV, veuillez choisir la formule EASY TV.")]
        [InlineData(1, "10000000000001", "9999", "Vous avez indiqué un code incorrect!")]
        public async Task Tv_subscription_errors_are_shown(int package, string number, string code, string message)
        {
            var home = await LoggedIn();
            Tap(HomeAction(home, "Canal +"));
            var popup = await Popup<NouveauCanalPlus>();
            // Package 0 skips choosing, which gives the "choose a package" error.
            if (package > 0) ChoosePackage(popup, package);
            Type(popup, "Numéro réabonnement ... ", number);
            Type(popup, "Nom et Prénom ...", "CLIENT");
            Type(popup, "Téléphone abonné ... ", "620123456");
            Type(popup, "Code d'acces", code);
            Click(popup, "Enregistrer");
            Assert.Equal(message, await Dialog());
            await Close(popup);
        }

        [Theory]
        [InlineData(1, 0, true, "Gray")]
        [InlineData(1, 1, false, "Green")]
        [InlineData(3, 2, false, "Red")]
        [InlineData(3, 3, false, "Red")]
        [InlineData(2, 0, true, "Gray")]
        [InlineData(2, 3, false, "Green")]
        [InlineData(4, 4, false, "Red")]
        [InlineData(5, 0, true, "Gray")]
        [InlineData(5, 1, false, "Green")]
        [InlineData(5, 2, false, "Red")]
        public void Operation_states_per_type(int type, int etat, bool pending, string colour)
        {
            // Both ways of setting the state must agree: passing etat to the constructor, and
            // SetEtat on an item built without it.
            var built = new ItemElementM(5, 1000, 1000, "660123456", 1, "", "", type, null, etat);
            // Example: type 2 with etat 3 is expected green and not pending, while type 1 with
            // etat 0 is gray and pending.
            var set = new ItemElementM(5, 1000, 1000, "660123456", 1, "", "", type);
            set.SetEtat(etat);
            foreach (var item in new[] { built, set })
                Assert.Equal((pending, colour), (item.EnAttente, item.Couleur));
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public async Task Settling_updates_the_matching_entry_and_prunes_settled_ones_after_30_minutes(bool push)
        {
            // A fresh phone gives an empty local cache, so only the list inserted below is
            // present.
            await StartFresh();
            var old = DateTime.Now.AddMinutes(-31);
            // Keys are (type, element): (1,7) pending and recent; (2,7) pending and 31 minutes
            // old; (5,8) settled (Etat 1) and 31 minutes old; (4,9) settled (Etat 3) and 10
            // minutes old.
            var cached = new List<ItemElementM>
            {
                new(1, 1000, 1000, "660000001", 7, "", "", 1),
                new(5, 1000, 1000, "660000002", 7, "", "", 2, old),
                new(1, 1000, 1000, "10000000000001", 8, "", "", 5, old, 1),
                new(5, 1000, 1000, "660000003", 9, "", "", 4, DateTime.Now.AddMinutes(-10), 3),
            };
            await Akavache.BlobCache.LocalMachine.InsertObject("Liste_Evtetix", cached);
            var data = new DataEvtetix(123456, 789, new List<DataCommissionEvtetix>());
            // Both branches report type 1, element 7, status 2 and balance 123456: once as a hub
            // push in PushData's short fields, once as a polling answer.
            if (push) await Operation.Initialisation(new Service.PushData { T = 1, I = 7, E = 2, S = data.Solde, TC = 789, DCS = data.dataCommissionEvtetix });
            else await Operation.Initialisation(new OutPuEvtetix { ListElement = new() { new ItemElement { ID_Type = 1, ID_Element = 7, Statut = 2 } }, dataEvtetix = data });

            Assert.True(Operation.HasUpdateItem);
            Assert.Equal(123456, Data.dataEvtetix.Solde);
            var left = (await Operation.GetEvtetixAsync(0)).ToDictionary(o => (o.ID_Type, o.ID_Element), o => o.EnAttente);
            // Only (1,7) is updated: (2,7) has the same element but another type and stays
            // pending, even though old. (5,8) is dropped as settled and over 30 minutes old; (4,9)
            // is settled but recent and stays.
            Assert.Equal(new Dictionary<(int, double), bool> { [(1, 7)] = false, [(2, 7)] = true, [(4, 9)] = false }, left);
        }

        /// <summary>Closes a popup with its "X" (which also clears the popup's open flag).</summary>
        static async Task Close(Rg.Plugins.Popup.Pages.PopupPage popup)
        {
            Click(popup, "X");
            await Until(() => !Popups().Contains(popup));
        }

        /// <summary>
        /// Puts the normal 2-second settle delay back and settles every unsettled server operation
        /// successfully, so later tests start with none pending.
        /// </summary>
        static void SettleAll()
        {
            State.SettleDelay = TimeSpan.FromSeconds(2);
            foreach (var o in State.Operations.Where(o => !o.Settled)) State.Settle(o.ID_Element, true);
        }

        /// <summary>
        /// The label's text ends with a space; the frame is the label's grandparent.
        /// </summary>
        static Frame CommissionFrame(Home home) => Ui(() =>
            (Frame)Descendants(home).OfType<Label>().First(l => l.Text == "Commission ").Parent.Parent);

        /// <summary>
        /// The template's radio button, checked in a cell bound to package id, is what selects the
        /// package in the popup.
        /// </summary>
        static void ChoosePackage(NouveauCanalPlus popup, int id) => Ui(() =>
        {
            var cell = (View)popup.FindByName<CollectionView>("collectionView").ItemTemplate.CreateContent();
            cell.BindingContext = Data.Abonnement_Canal.First(a => a.ID_Abonnement_Canal == id);
            Descendants(cell).OfType<RadioButton>().First().IsChecked = true;
        });

        /// <summary>Checks the radio button of the popup's mode template, as a realised cell would.</summary>
        static void ChooseMode(NouveauRetrait popup, int mode) => Ui(() =>
        {
            var cell = (View)Field<CollectionView>(popup, "collectionView").ItemTemplate.CreateContent();
            cell.BindingContext = Data.ModePaiement.First(m => m.Id == mode);
            Descendants(cell).OfType<RadioButton>().First().IsChecked = true;
        });

        /// <summary>An operation made on the server for agent 1 (as from another phone).</summary>
        static void Seed(int type, string number)
        {
            var a = State.AgentById(1);
            // Types 1 to 4 send their amount, numbers and access code encrypted with the agent's
            // key pair; the type-5 body sends them as they are.
            string Enc(string v) => AppPos.Server.BackendState.Encrypt(v, a.Publickey, a.Secretkey);
            var body = Newtonsoft.Json.Linq.JObject.FromObject(type switch
            {
                1 or 3 => (object)new { ID_Client = 1, Montant = Enc("1000"), NumeroRecharger = Enc(number), Code_Acces = Enc(a.Code_Access), Nom = "" },
                2 or 4 => new { ID_Client = 1, ID_Mode = 5, Montant = Enc("1000"), Numero = Enc(number) },
                _ => new { ID_Client = 1, ID_Abonnement_Canal = 4, Numero_Abonnement = number, Telephone = "", Nom = "", Code_Access = a.Code_Access }
            });
            // Type 4 goes through the same server call as type 2, with true as its last argument.
            _ = type switch { 1 or 3 => State.Achat(a, body, type), 2 or 4 => State.DepotOuRetrait(a, body, type == 4), _ => State.AbonnementTv(a, body) };
        }

        /// <summary>A mode-5 payment through Home's popup; returns the server's pending operation.</summary>
        static async Task<AppPos.Server.Operation> Pay(Home home, string number, string amount)
        {
            Tap(HomeAction(home, "Paiement"));
            var popup = await Popup<NouveauRetrait>();
            // Mode 5 is the one whose confirmation names MTN Mobile Money and creates a pending
            // type-2 operation on the server.
            ChooseMode(popup, 5);
            Type(popup, "Numéro du retrait ... ", number);
            Type(popup, "Montant ... ", amount);
            Click(Field<Button>(popup, "OkBtn"));
            Assert.Contains("MTN Mobile Money", await Dialog());
            // Waiting until no popup is left makes sure the payment popup has closed before the
            // server operation is looked up.
            await Until(() => Popups().Count == 0);
            return await Until(() => State.Operations.LastOrDefault(o => o.ID_Type == 2 && o.NumeroRecharger == number && !o.Settled));
        }
    }
}
