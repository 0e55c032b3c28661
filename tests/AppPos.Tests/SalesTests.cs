/*
 * These tests drive the running app through its pages and popups with the Harness helpers and
 * compare what it shows with the server-side state in State. The constructor sets
 * State.SettleDelay to infinite so that operations stay pending, and each test settles them itself
 * with State.Settle; Dispose puts the old delay back. A sale or deposit test runs Open to reach
 * the popup, then Fill to type and save, then Dialog to read the confirmation, and last
 * PendingThenValid to check Home and the server before and after the settle. Other tests cover
 * Home's balance masking, theme and menu, refused inputs, entry formatting, dialog threading and
 * thousands formatting.
 */
using AppPos.Models;
using AppPos.UserControls;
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
    /// <summary>J5–J8: Home, point-of-sale sale, client sale, deposit. Operations settle when a test says so.</summary>
    public class SalesTests : IDisposable
    {
        /// <summary>
        /// Field initializers run before the constructor body, so this captures the delay in force
        /// before the constructor replaces it.
        /// </summary>
        readonly TimeSpan settleDelay = State.SettleDelay;
        /// <summary>
        /// With an infinite delay nothing settles by itself, so PendingThenValid can always find
        /// its operation with EnAttente set.
        /// </summary>
        public SalesTests() => State.SettleDelay = Timeout.InfiniteTimeSpan;
        /// <summary>
        /// Restores the captured delay so that other test classes keep their own settle behaviour.
        /// </summary>
        public void Dispose() => State.SettleDelay = settleDelay;

        /// <summary>
        /// Looks up the harness agent by phone on every access; tests assign its fields (Solde,
        /// Activer_Pos) to change what the server reports.
        /// </summary>
        static AppPos.Server.Agent Me => State.AgentByPhone(long.Parse(Harness.Agent));
        /// <summary>
        /// The BindingContext is read on the UI thread through Ui, like every other view access
        /// here.
        /// </summary>
        static HomeVM Vm(Home home) => Ui(() => (HomeVM)home.BindingContext);
        static Label SoldeLabel(Home home) => Field<Label>(home, "Lsolde");

        /// <summary>
        /// Fires the toolbar item found by its text the way a menu tap would; First throws if no
        /// item has that text.
        /// </summary>
        static void Menu(Page page, string text) => Ui(() => ((IMenuItemController)page.ToolbarItems.First(t => t.Text == text)).Activate());

        /// <summary>Opens the popup of a job: Home "Pdv" / "Client", or flyout Dépôts then its "+".</summary>
        static async Task<Rg.Plugins.Popup.Pages.PopupPage> Open(string job)
        {
            // Every job starts from a logged-in Home, which LoggedIn returns.
            var home = await LoggedIn();
            if (job != "Depot")
            {
                var button = HomeAction(home, job);
                // The button must be enabled; the test for an agent without point of sale checks
                // the opposite case.
                Assert.True(Ui(() => button.IsEnabled));
                Tap(button);
                // "Pdv" opens NouveauAchat, and any other Home job opens NouveauAchatStk.
                return job == "Pdv" ? await Popup<NouveauAchat>() : await Popup<NouveauAchatStk>();
            }
            // Deposits have no Home button and are reached through the flyout page instead.
            var depots = await Open<Depots>("Dépôts");
            // The "+" is the only Grid clipped by an EllipseGeometry, its round shape.
            Tap(Find<Grid>(depots, g => g.Clip is Xamarin.Forms.Shapes.EllipseGeometry));
            return await Popup<NouveauDepot>();
        }

        /// <summary>
        /// The pin defaults to the harness agent's code, so only the refusal cases pass another
        /// one.
        /// </summary>
        static void Fill(Element popup, string number, string amount, string pin = AgentCode)
        {
            // The deposit popup labels its number field differently, so the placeholder is chosen
            // by popup type.
            Type(popup, popup is NouveauDepot ? "Numéro de paiement ... " : "Numéro à recharger ... ", number);
            // Only NouveauAchat asks for a quantity; the client sale and deposit popups ask for an
            // amount.
            Type(popup, popup is NouveauAchat ? "Quantité ... " : "Montant ... ", amount);
            Type(popup, "Code d'acces", pin);
            Click(popup, "Enregistrer");
        }

        /// <summary>The operation shows pending on Home, debited and commissioned as the server did; settled, it turns valid.</summary>
        static async Task PendingThenValid(int type, (long Solde, int Commission) before, int debit, bool shownWhilePending = true)
        {
            // The popup closes once the confirmation is accepted, and only then is Home checked.
            await Until(() => Popups().Count == 0);
            // After a deposit the Dépôts page is still showing, so the shell is switched to its
            // first item, Home.
            if (AndroidHost.CurrentPage is not Home) Ui(() => Shell.Current.CurrentItem = Shell.Current.Items[0]);
            var home = await PageOf<Home>();
            var vm = Vm(home);
            // Until polls until the lambda gives a non-null value, here the first pending
            // operation of the wanted type.
            var op = await Until(() => vm.Operations?.FirstOrDefault(o => o.ID_Type == type && o.EnAttente));
            // The ID_Element shown on Home is the key of the operation in the server state.
            var stored = State.OperationById((long)op.ID_Element);
            Assert.Equal((type, false), (stored.ID_Type, stored.Settled));
            Assert.True(stored.Commission > 0);
            // The debit leaves the balance and the stored commission is added to the total, for
            // example before (1 000 000, 50), debit 2000, commission 40 gives (998 000, 90).
            Assert.Equal((before.Solde - debit, before.Commission + stored.Commission), (Me.Solde, Me.Total_Commission));
            // When false, only the server-side figures are checked before the settle; the balance
            // on screen is compared after it.
            if (shownWhilePending)
                Assert.Equal((SeparateurMillier.Separateur(Me.Solde), SeparateurMillier.Separateur(Me.Total_Commission)), (vm.Solde, vm.CommissionA));

            // A sale reconnects the hub and the settle is pushed; a deposit settles through Home's
            // polling, which pauses between its requests.
            if (type != 4) await Until(() => State.Hub.ConnectionCount(Me.ID_Client) > 0);
            else
            {
                // Snapshot of the poll count, so that only the requests made during the next two
                // seconds are counted.
                var polls = State.EtatEvtetixCalls;
                await Task.Delay(2000);
                // At most two polls in two seconds shows that Home waits between its requests.
                Assert.InRange(State.EtatEvtetixCalls - polls, 0, 2);
            }
            // Settles the stored operation as successful; the test fails if Settle returns false.
            Assert.True(State.Settle(stored.ID_Element, true));
            // A settled operation turns green on Home, pushed by the hub for sales or picked up by
            // polling for deposits.
            await Until(() => vm.Operations.First(o => o.ID_Element == op.ID_Element).Couleur == "Green");
            // For a deposit, this is the first check of the balance shown on Home.
            Assert.Equal(SeparateurMillier.Separateur(Me.Solde), vm.Solde);
        }

        [Fact]
        public async Task Home_shows_hides_refreshes_the_balance_switches_theme_and_runs_its_menu()
        {
            var home = await LoggedIn();
            var vm = Vm(home);
            // The tap targets for balance and commission are the grandparents of their labels.
            var balance = Ui(() => (View)SoldeLabel(home).Parent.Parent);
            var commission = Ui(() => (View)Descendants(home).OfType<Label>().First(l => l.Text == "Commission ").Parent.Parent);
            Assert.Equal((SeparateurMillier.Separateur(Me.Solde), Color.Black), Ui(() => (SoldeLabel(home).Text, SoldeLabel(home).TextColor)));
            Assert.Equal(SeparateurMillier.Separateur(Me.Total_Commission), vm.CommissionA);

            Tap(balance);
            Tap(commission);
            // One tap on each target masks its figure as six asterisks, and a second tap at 94
            // shows it again.
            Assert.Equal(("******", "******"), Ui(() => (SoldeLabel(home).Text, vm.CommissionA)));
            Tap(balance);
            Tap(commission);
            Assert.Equal((SeparateurMillier.Separateur(Me.Solde), SeparateurMillier.Separateur(Me.Total_Commission)), Ui(() => (SoldeLabel(home).Text, vm.CommissionA)));

            // A balance changed on the server shows after a double tap, red once negative.
            var solde = Me.Solde;
            // The finally block restores the agent's balance so that later tests start from the
            // usual figure.
            try
            {
                Me.Solde = -500;
                // A double tap asks the server again; the label then shows the new balance, -500.
                Tap(balance, taps: 2);
                await Until(() => SoldeLabel(home).Text == "-500");
                // After a restart Home reloads the negative balance and colours it red.
                home = (Home)await Restart();
                Assert.Equal(Color.Red, Ui(() => SoldeLabel(home).TextColor));
            }
            finally { Me.Solde = solde; }

            // The theme toggle is the grandparent of the Frame named "Fra".
            var theme = Ui(() => (View)Field<Frame>(home, "Fra").Parent.Parent);
            Assert.Equal("Light", HomeVM.ThemesCourant);
            // Two taps go to Dark and then back to Light, so the app ends in the theme it started
            // in; each step checks the PrimaryColor resource and the status bar colour.
            foreach (var (name, colour) in new[] { ("Dark", "#FF170808"), ("Light", "#FF8E0E00") })
            {
                Tap(theme);
                Assert.Equal(name, HomeVM.ThemesCourant);
                Assert.Equal(Color.FromHex(colour), Ui(() => (Color)Application.Current.Resources["PrimaryColor"]));
                Assert.Equal(colour, AndroidHost.Activity.Window.StatusBarColor.ToString());
            }

            Menu(home, "Inviter");
            Menu(home, "Nous écrire");
            // StandIn records each share or launcher call, so both menu actions must have run
            // before the checks.
            await Until(() => StandIn.Opened.Count >= 2);
            // The invitation shared through the menu carries the agent's promo code.
            Assert.Contains(StandIn.Opened, l => l.StartsWith("Share:") && l.Contains(Me.Code_Promo));
            Assert.Contains("Launcher: whatsapp://send?phone=" + State.GlobalData.Whatsapp, StandIn.Opened);
            Menu(home, "Notifications");
            await PageOf<Notification>();
        }

        [Fact]
        public async Task Point_of_sale_sale_goes_pending_then_valid()
        {
            var popup = await Open("Pdv");
            var before = (Me.Solde, Me.Total_Commission);
            Fill(popup, "660123456", "2000");
            // The confirmation shows the amount with a space as thousands separator.
            Assert.Contains("2 000", await Dialog());
            // Type 3 is the type Home uses for a point-of-sale sale; the client sale at 146 uses 1
            // and the deposit uses 4.
            await PendingThenValid(3, before, 2000);
        }

        [Fact]
        public async Task Client_sale_goes_pending_then_valid()
        {
            var popup = await Open("Client");
            var before = (Me.Solde, Me.Total_Commission);
            Fill(popup, "620123456", "5000");
            Assert.Contains("5 000", await Dialog());
            await PendingThenValid(1, before, 5000);
        }

        [Fact]
        public async Task Deposit_goes_pending_then_succeeds()
        {
            var popup = await Open("Depot");
            var before = (Me.Solde, Me.Total_Commission);
            Fill(popup, "660123456", "3000");
            Assert.Contains("MTN Mobile Money", await Dialog());
            // Until waits for the last unsettled type-4 operation to exist on the server before
            // its operator is compared.
            Assert.Equal(5, await Until(() => State.Operations.LastOrDefault(o => o.ID_Type == 4 && !o.Settled)?.ID_Operateur));
            // The deposit answer carries no balance: Home shows the new one once it polled.
            await PendingThenValid(4, before, 3000, shownWhilePending: false);
        }

        [Fact]
        public async Task An_agent_without_pos_or_deposit_gets_neither()
        {
            // The finally block turns both rights back on for the other tests, since Me is shared.
            try
            {
                (Me.Activer_Pos, Me.Activer_Depot) = (false, false);
                var home = await LoggedIn();
                Assert.False(Ui(() => HomeAction(home, "Pdv").IsEnabled));
                // Collects the titles of the content in every visible shell item; "Dépôts" must
                // not be among them.
                Assert.DoesNotContain(Ui(() => Shell.Current.Items.Where(i => i.IsVisible).SelectMany(i => i.Items.SelectMany(s => s.Items)).Select(c => c.Title).ToList()), t => t == "Dépôts");
            }
            finally { (Me.Activer_Pos, Me.Activer_Depot) = (true, true); }
        }

        [Theory]
        [InlineData("Pdv", "66012345", "2000", AgentCode, "Le format du numero est incorrect!")]
        [InlineData("Pdv", "700123456", "2000", AgentCode, "Le numéro n'est pas reconu!")]
        [InlineData("Pdv", "6A0123456", "2000", AgentCode, "Le numéro n'est pas reconu!")]
        [InlineData("Pdv", "660123456", "20a0", AgentCode, "Vous ne pouvez acheter moins de 1 000 UV")]
        [InlineData("Pdv", "655123456", "5000", AgentCode, "Désolé pour le moment, nous ne livrons pas ce produit!")]
        [InlineData("Pdv", "660123456", "999", AgentCode, "Vous ne pouvez acheter moins de 1 000 UV")]
        [InlineData("Pdv", "660123456", "2000", "9999", "Vous avez indiqué un code incorrect!")]
        [InlineData("Pdv", "660123456", "5000001", AgentCode, "Echec : Vous ne pouvez acheter plus de 5 000 000.")]
        [InlineData("Client", "620123456", "5200", AgentCode, "Le montant dois être un multiple de : 500")]
        [InlineData("Client", "620123456", "900000000", AgentCode, "Votre solde est de : ")]
        [InlineData("Depot", "700123456", "3000", AgentCode, "Le numéro renseigné ne correspond à aucun mode de paiement.")]
        [InlineData("Depot", "655123456", "3000", AgentCode, "Le numéro renseigné ne correspond à aucun mode de paiement.")]
        [InlineData("Depot", "660123456", "900000000", AgentCode, "Vous ne disposez pas de ce montant.")]
        [InlineData("Depot", "660123456", "3000", "9999", "Vous avez indiqué un code incorrect!")]
        public async Task A_refused_operation_shows_why_and_stores_nothing(string job, string number, string amount, string pin, string message)
        {
            var popup = await Open(job);
            // The operation count before the attempt; it must not change whatever the refusal.
            var count = State.Operations.Count;
            Fill(popup, number, amount, pin);
            // Only the "Echec" case passes the app's own checks and shows a confirmation first;
            // the server refuses after that. The other cases are refused before any confirmation.
            if (message.StartsWith("Echec")) await Dialog();   // the confirmation; the server refuses
            Assert.StartsWith(message, await Dialog());
            Assert.Equal(count, State.Operations.Count);
            // The refused popup stays open, and it is the only one open.
            Assert.Equal(new[] { popup }, Popups());
            Click(popup, "X");
        }

        [Fact]
        public async Task Cancelling_the_confirmation_sends_nothing()
        {
            var popup = await Open("Pdv");
            var count = State.Operations.Count;
            Fill(popup, "660123456", "2000");
            // Answering the confirmation with cancel must leave the server untouched and the popup
            // open.
            await Dialog(ok: false);
            Assert.Equal(count, State.Operations.Count);
            Assert.Equal(new[] { popup }, Popups());
            Click(popup, "X");
        }

        [Fact]
        public async Task Each_entry_formats_by_its_own_keyboard_and_separation()
        {
            await StartFresh();
            var texts = Ui(() =>
            {
                // Built as a popup builds them: the phone entry first, the amount after it.
                var phones = new View[] { new IconeEntry { KeyboardValue = Keyboard.Telephone }, new ImageEntry { IsSeparated = true, KeyboardValue = Keyboard.Telephone }, new ContactPicker { KeyboardValue = Keyboard.Telephone } };
                var amounts = new View[] { new IconeEntry { KeyboardValue = Keyboard.Numeric }, new ImageEntry { IsSeparated = true, KeyboardValue = Keyboard.Numeric }, new ContactPicker { KeyboardValue = Keyboard.Numeric } };
                _ = new ImageEntry().Value; // an entry without separation, read elsewhere
                ((ContactPicker)phones[2]).IconeSource = null;
                // The same nine digits go into all six entries.
                foreach (var entry in phones.Concat(amounts)) Find<Entry>(entry).Text = "660123456";
                return phones.Concat(amounts).Select(e => Find<Entry>(e).Text).ToArray();
            });
            // A phone keyboard groups the digits 3-2-2-2 and a numeric keyboard groups them 3-3-3,
            // whatever the control or its IsSeparated flag.
            Assert.Equal(new[] { "660 12 34 56", "660 12 34 56", "660 12 34 56", "660 123 456", "660 123 456", "660 123 456" }, texts);
        }

        [Fact]
        public async Task A_dialog_runs_its_action_on_the_ui_thread_whatever_its_segments()
        {
            await StartFresh();
            bool? onUiThread = null;
            // The action records whether it ran with no invoke required, that is, on the UI
            // thread.
            Ui(() => MessageDialog.Show(MessageDialogType.Confirmation, "Titre & fusion @ Sans valeur", true, () => onUiThread = !Device.IsInvokeRequired, null, true));
            // The text between "&" and "@" does not show in the dialog, and a "|" stands between
            // the remaining parts.
            Assert.Equal("Titre | Sans valeur", (await Dialog()).Replace("  ", " ").Trim());
            // Until returns once the action has set the flag, then the flag itself is asserted.
            Assert.True(await Until(() => onUiThread));
        }

        /// <summary>
        /// Whole numbers get space-grouped thousands, a fraction is shown with a comma and three
        /// decimals, and null gives "0".
        /// </summary>
        [Theory]
        [InlineData(1234567d, "1 234 567")]
        [InlineData(1234.5, "1 234,500")]
        [InlineData(null, "0")]
        public void Amounts_are_shown_with_space_thousands(double? value, string shown) =>
            Assert.Equal(shown, value == null ? SeparateurMillier.Separateur((int?)null) : SeparateurMillier.Separateur(value.Value));
    }
}
