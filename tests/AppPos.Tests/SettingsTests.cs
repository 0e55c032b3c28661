/*
 * These tests cover the pages reached from Home and its settings: history and search,
 * notifications, recruitment, profile and access-code edits, deleting the location and the
 * account, the balance switch, the contact pages and the contact picker. Most tests register a
 * fresh agent through NewAgent, so their data on the shared server state does not meet other
 * tests'. Sell adds client sales straight to the server with the same encrypted fields the app
 * sends. OpenSetting opens a page through a row of Parametres, and TapEvent fires handlers wired
 * to the Tapped event, which Harness.Tap does not reach.
 */
using AppPos.Server;
using AppPos.ViewsModels;
using AppPos.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using static AppPos.Tests.Harness;

namespace AppPos.Tests
{
    /// <summary>J14–J20: history, search, notifications, recruitment, settings, contact pages, contact picker.</summary>
    public class SettingsTests
    {
        [Fact]
        public async Task Historique_lists_the_newest_page_and_Recherche_the_sales_to_a_number()
        {
            var (phone, code) = NewAgent();
            // Twenty sales to one number, then one to another, so the newest of the 21 sales is
            // the odd one and the oldest falls outside the first page.
            for (int i = 0; i < 20; i++) Sell(phone, code, "620123456", 1000);
            Sell(phone, code, "660123456", 2000);
            await LoggedIn(phone, code);

            var histo = await Open<Historique>("Historique");
            var list = await Until(() => Find<ListView>(histo).ItemsSource as List<Models.ItemElementM>);
            // The first page holds 20 of the 21 sales, so the oldest is missing.
            Assert.Equal(20, list.Count); // one page, newest first
            Assert.Equal("660123456", list[0].NumeroRecharger);
            // The IDs decrease down the list, which is newest first.
            Assert.True(list[0].ID_Element > list[19].ID_Element);
            var cell = Ui(() => Cells(Find<ListView>(histo))[0]);
            // Tapping the cell's grid with a recognizer opens its detail; the last visible grid at
            // 279 is that detail.
            Tap(Ui(() => Descendants(cell).OfType<Grid>().First(g => g.GestureRecognizers.Count > 0)));
            var detail = Ui(() => Descendants(cell).OfType<Grid>().Last(g => g.IsVisible));
            // The detail shows the number grouped 3-2-2-2, followed by the operation's message.
            Assert.Equal(new[] { "660 12 34 56", list[0].Message }, Ui(() => Descendants(detail).OfType<Label>().Take(2).Select(l => l.Text).ToArray()));

            var recherche = await Open<Recherche>("Recherche");
            // The spaced number still finds the stored 660123456, so the search ignores spaces.
            Search(recherche, "660 12 34 56");
            var found = await Until(() => Find<ListView>(recherche).ItemsSource as List<Models.ItemElementM>);
            Assert.Equal("660123456", Assert.Single(found).NumeroRecharger);
            Search(recherche, "660999888");
            Assert.Equal("Aucun resultat.", await Dialog());
        }

        [Fact]
        public async Task Notifications_are_listed_and_refreshed_by_pulling()
        {
            var (phone, code) = NewAgent();
            // Notifications are posted to the agent's ID_Client, not to its phone.
            var id = State.AgentByPhone(long.Parse(phone)).ID_Client;
            State.PostNotification(id, "Promo", "Bonus de 2 %");
            var home = await LoggedIn(phone, code);
            // The toolbar command is run directly to open the notification page.
            Ui(() => home.ToolbarItems.First(t => t.Text == "Notifications").Command.Execute(null));
            var page = await PageOf<Views.Notification>();
            var first = await Until(() => Find<ListView>(page).ItemsSource as List<Models.NotificationM>);
            Assert.Equal("Bonus de 2 %", Assert.Single(first).Description);

            State.PostNotification(id, "Maintenance", "Ce soir"); // (also pushed: a dialog may show over the page)
            // Setting IsRefreshing starts the same refresh a pull would.
            Ui(() => Find<RefreshView>(page).IsRefreshing = true); // the pull
            // Until polls until the list holds both notifications; the first list stays in place
            // until then.
            var list = await Until(() => Find<ListView>(page).ItemsSource is List<Models.NotificationM> l && l.Count == 2 ? l : null);
            // The notification posted last comes first.
            Assert.Equal(new[] { "Maintenance", "Promo" }, list.Select(n => n.Titre));
            // The refresh must end by itself once the list is loaded.
            await Until(() => !Find<RefreshView>(page).IsRefreshing);
        }

        [Fact]
        public async Task Recrutement_shows_totals_both_tabs_and_a_double_tap_dials()
        {
            var (phone, code) = NewAgent();
            // The second agent registers with the first agent's promo code, which makes it the
            // first agent's recruit.
            var (recrue, _) = NewAgent(State.AgentByPhone(long.Parse(phone)).Code_Promo);
            await LoggedIn(phone, code);
            var page = await Open<Promotion>("Recrutement");
            var vm = Ui(() => (PromotionVM)page.BindingContext);
            await Until(() => vm.PromoTotal);
            // The labels, joined in order, must include the totals row for one recruit.
            Assert.Contains("Quantité|1|0|1|Montant", Ui(() => string.Join("|", Descendants(page).OfType<Label>().Select(l => l.Text))));
            Assert.Equal(1, vm.NB_CLient_Relance);

            var lists = Ui(() => Descendants(page).OfType<ListView>().ToList()); // "Non Validé", "A Relancer"
            Assert.Equal(2, lists.Count);
            foreach (var list in lists)
            {
                var cell = Ui(() => Cells(list).Single());
                Assert.Equal("RECRUE " + recrue, Ui(() => Descendants(cell).OfType<Label>().First().Text));
                // A double tap on each cell dials the recruit's number.
                Tap(Ui(() => cell.View), taps: 2);
            }
            Assert.Equal(2, StandIn.Opened.Count);
            // Spaces are dropped before comparing, so only the digits dialled matter.
            Assert.All(StandIn.Opened, line => Assert.Equal("PhoneDialer:" + recrue, line.Replace(" ", "")));
        }

        [Fact]
        public async Task Personal_info_edit_reaches_the_server_the_stored_data_and_the_shell()
        {
            var (phone, code) = NewAgent();
            await LoggedIn(phone, code);
            var edit = await OpenSetting<Modifier_Infos_Personnel>("Modifier mon profile");
            // Before any edit, the name field holds the name given at registration.
            Assert.Equal("RECRUE " + phone, Ui(() => Find<Entry>(edit, e => e.Placeholder == "Nom et Prénom ...").Text));
            Type(edit, "Nom et Prénom ...", "Kadiatou Sow");
            // The number is typed with spaces; the server stores it without them.
            Type(edit, "Numéro Retour MOMO ...", "661 23 45 67");
            Click(edit, "Enregistrer");
            Assert.Equal("Modification éffectué avec succes.", await Dialog());

            var home = await PageOf<Home>();
            var agent = State.AgentByPhone(long.Parse(phone));
            // The server stores the name in upper case.
            Assert.Equal(("KADIATOU SOW", "661234567"), (agent.Nom, agent.Numero_Retour_Momo));
            // The app's local user data is updated as well, and Home's view model at 349 shows the
            // new name.
            Assert.Equal(("KADIATOU SOW", "661234567"), (Data.userData.Nom, Data.userData.Numero_Retour_Momo));
            Assert.StartsWith("KADIATOU", Ui(() => ((HomeVM)home.BindingContext).Nom));
        }

        [Theory]
        [InlineData("Téléphone personnel ...", "66200001", "Le Numéro Personnel doit contenir 9 chiffres!")]
        [InlineData("Téléphone personnel ...", "650000001", "Le numéro n'est pas reconu!")]
        [InlineData("Numéro paiement marchand ...", "660000009", "Le numéro n'est d'orange!")]
        [InlineData("Numéro Retour MOMO ...", "620000009", "Le Numéro Retour Momo doit être un numéro MTN!")]
        [InlineData("Numéro Retour ORMO ...", "SELF", "Votre numéro de retour ORMO et votre numéro personnel sont identiques.")]
        [InlineData("Téléphone personnel ...", Harness.Agent, "Echec : Ce numéro est déjà utilisé par un autre compte.")]
        public async Task Personal_info_number_checks(string field, string value, string message)
        {
            var (phone, code) = NewAgent();
            await LoggedIn(phone, code);
            var edit = await OpenSetting<Modifier_Infos_Personnel>("Modifier mon profile");
            // "SELF" stands for the agent's own phone, so the ORMO return number equals the
            // personal number.
            Type(edit, field, value == "SELF" ? phone : value);
            Click(edit, "Enregistrer");
            Assert.Equal(message, await Dialog());
            // After each refusal, the personal number on the server is still the registration
            // phone.
            Assert.Equal(long.Parse(phone), State.AgentByPhone(long.Parse(phone)).Numero_Personnel);
        }

        [Fact]
        public async Task Changed_access_code_is_the_one_the_next_sale_takes()
        {
            var (phone, code) = NewAgent();
            var home = await LoggedIn(phone, code);
            // Old code, then the new code twice.
            await ChangeCode(code, "4321", "4321");
            Assert.Equal("Modification éffectué avec succes", await Dialog());
            Assert.Equal("4321", State.AgentByPhone(long.Parse(phone)).Code_Access);
            // The new code goes to SecureStorage under "MotDePasse", and Preferences holds no key
            // by that name.
            Assert.Equal(("4321", false), (await SecureStorage.GetAsync("MotDePasse"), Preferences.ContainsKey("MotDePasse")));

            // Runs the AchatStk command of Home's view model, which opens the client-sale popup.
            Ui(() => ((HomeVM)home.BindingContext).AchatStk.Execute(null));
            var sale = await Popup<Views.Popup.NouveauAchatStk>();
            Type(sale, "Numéro à recharger ... ", "660111222");
            Type(sale, "Montant ... ", "5000");
            Type(sale, "Code d'acces", "4321");
            Click(Field<Button>(sale, "OkBtn"));
            Assert.StartsWith("Confirmation", await Dialog());
            var id = State.AgentByPhone(long.Parse(phone)).ID_Client;
            // The sale reaches the server, so the changed code was accepted.
            await Until(() => State.Operations.Any(o => o.ID_Client == id && o.NumeroRecharger == "660111222"));
            await Until(() => Popups().Count == 0);
        }

        [Theory]
        [InlineData("", "4321", "4321", "Vous devez renseigner le Code d'acces.")]
        [InlineData("9999", "4321", "4321", "Le code renseigné est incorect.")]
        [InlineData("CODE", "4321", "4322", "Le code d'acces et la confirmation sont differents.")]
        [InlineData("CODE", "12", "12", "Le nouveau code d'accès doit avoir au moins 4 caractères.")]
        public async Task Access_code_checks(string old, string code1, string code2, string message)
        {
            var (phone, code) = NewAgent();
            await LoggedIn(phone, code);
            // "CODE" stands for the agent's real code, so only the new codes are wrong in those
            // cases.
            await ChangeCode(old == "CODE" ? code : old, code1, code2);
            Assert.Equal(message, await Dialog());
            // After any refused change, the server and secure storage still hold the original
            // code.
            Assert.Equal(code, State.AgentByPhone(long.Parse(phone)).Code_Access);
            Assert.Equal(code, await SecureStorage.GetAsync("MotDePasse"));
        }

        [Fact]
        public async Task Deleting_the_location_then_the_account_leaves_a_refused_login()
        {
            var (phone, code) = NewAgent();
            await LoggedIn(phone, code);
            var agent = State.AgentByPhone(long.Parse(phone));
            // The position is sent after the login, so the test waits for it before deleting.
            await Until(() => agent.Positions.Count > 0); // sent after the login

            var loc = await OpenSetting<Supprimer_Client_Localisation>("Supprimer ma localisation");
            Ui(() => Find<Editor>(loc).Text = "Vie privée");
            Click(loc, "Supprimer");
            // A confirmation comes first, then the success message; after that the agent has no
            // positions left.
            Assert.Equal("Confirmez vous cette suppression?", (await Dialog()).Trim());
            Assert.Equal("Suppression effectué avec succes!", await Dialog());
            Assert.Empty(agent.Positions);

            // Going back returns to Parametres, where the account row is tapped.
            await Ui(() => Shell.Current.Navigation.PopAsync()); // back
            TapText(await PageOf<Parametres>(), "Supprimer compte");
            var del = await PageOf<Suppression_Compte>();
            Ui(() => Find<Editor>(del).Text = "Je pars");
            Click(del, "Supprimer");
            Assert.Equal("Confirmez vous cette suppression?", await Dialog());
            // Deleting the account logs the agent out, and the result dialog shows on the Login
            // page.
            await PageOf<Login>();
            Assert.Equal("Votre compte a été suspendu avec succes.", await Dialog());
            // The account is suspended with the reason typed, not removed, and the login at 431 is
            // refused.
            Assert.Equal((true, "Je pars"), (agent.Suspendu, agent.Motif_Suspension));
            await LogIn(phone, code);
            Assert.Equal("Votre compte est suspendu. Merci de contacter le service client.", await Dialog());
        }

        [Fact]
        public async Task Automatic_balance_switch_is_stored_and_survives_a_restart()
        {
            await LoggedIn();
            var page = await Open<Parametres>("Parametres");
            Assert.False(Ui(() => Find<Switch>(page).IsToggled));
            Ui(() => Find<Switch>(page).IsToggled = true);
            // Toggling the switch sets Data.LabeledSwitch immediately.
            Assert.True(Data.LabeledSwitch);

            // Clearing the in-memory flag stands in for a new process; the restart must restore it
            // from storage.
            Data.LabeledSwitch = false; // a new process
            await Restart();
            await PageOf<Home>();
            Assert.True(Data.LabeledSwitch);
            var again = await Open<Parametres>("Parametres");
            // A new Parametres page is built after the restart, and its switch reads the stored
            // value.
            Assert.NotSame(page, again);
            Assert.True(Ui(() => Find<Switch>(again).IsToggled));
            // Turning the switch back off leaves the stored setting as other tests expect it.
            Ui(() => Find<Switch>(again).IsToggled = false);
        }

        [Fact]
        public async Task Contact_pages_open_and_their_taps_dial_or_open_links()
        {
            await LoggedIn();
            var contact = await Open<NousContacter>("Nos contacts");
            // Rows are tapped by event because their recognizers are wired through Tapped, not
            // Command.
            foreach (var row in Ui(() => Descendants(contact).OfType<StackLayout>().Where(s => s.GestureRecognizers.Count > 0).ToList()))
                TapEvent(row);
            // Four rows give four records, which the collection checks in order: two links, then
            // two phone numbers.
            await Until(() => StandIn.Opened.Count == 4);
            Assert.Collection(StandIn.Opened,
                l => Assert.StartsWith("Launcher: https://www.facebook.com/", l),
                l => Assert.StartsWith("Launcher: https://chat.whatsapp.com/", l),
                l => Assert.Equal("PhoneDialer: " + State.GlobalData.Contact_Orange, l),
                l => Assert.Equal("PhoneDialer: " + State.GlobalData.Contact_Mtn, l));

            var about = await Open<A_Propos>("A Propos");
            // Only labels with FormattedText are joined; the return numbers are in those spans.
            var shown = Ui(() => string.Join("|", Descendants(about).OfType<Label>().Where(l => l.FormattedText != null).Select(l => l.FormattedText.ToString())));
            Assert.Contains("Numéro de retour : " + State.GlobalData.Numero_Retour_Ormo, shown);
            Assert.Contains("Numéro de retour : " + State.GlobalData.Numero_RetourMomo, shown);

            await Open<Qui_Sommes_Nous>("Qui sommes nous");
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public async Task Contact_picker_asks_then_fills_number_name_and_operator(bool accept)
        {
            var home = await LoggedIn();
            // The picked contact's number has a country prefix and spaces.
            StandIn.PickedContact = new Contact("Awa Camara", "+224 620 55 44 33");
            // Each system alert is answered with the theory's value.
            AndroidHost.AlertAnswerer = a => accept;
            // The finally block restores the default answerer, which accepts any alert that has an
            // accept button.
            try
            {
                Ui(() => ((HomeVM)home.BindingContext).AchatStk.Execute(null));
                var sale = await Popup<Views.Popup.NouveauAchatStk>();
                var picker = Find<UserControls.ContactPicker>(sale);
                Type(sale, "Numéro à recharger ... ", "660111222");
                TapEvent(Ui(() => Descendants(picker).OfType<Label>().First(l => l.GestureRecognizers.Count > 0)));
                await Until(() => AndroidHost.Alerts.Any(a => a.Title == "Nova Contact"));
                if (accept)
                {
                    // When accepted, the prefix and spaces are dropped, the name is filled in and
                    // an operator icon is chosen from the number.
                    await Until(() => picker.Value?.Replace(" ", "") == "620554433");
                    Assert.Equal(("Awa Camara", "Awa Camara", "File: @drawable/orange"),
                        Ui(() => (picker.Nom, picker.FindByName<Label>("NomContact").Text, picker.FindByName<Image>("Icone").Source.ToString())));
                }
                else
                {
                    await Until(() => string.IsNullOrEmpty(picker.Value)); // refused: the field is cleared, nothing picked
                    Assert.Equal("", Ui(() => picker.Nom));
                }
                // The popup is cancelled so no sale is sent.
                Click(Field<Button>(sale, "CancelBtn"));
                await Until(() => Popups().Count == 0);
            }
            finally { AndroidHost.AlertAnswerer = a => a.Accept != null; }
        }

        // ---- helpers of this file ----

        static int next = Random.Shared.Next(1000000, 9000000);

        /// <summary>A new agent (MTN number, balance 1 000 000) registered on the server, optionally recruited with a promo code.</summary>
        static (string phone, string code) NewAgent(string promo = null)
        {
            // "66" plus a seven-digit counter gives a nine-digit number, for example next 4521000
            // becomes "664521001".
            var phone = "66" + Interlocked.Increment(ref next);
            // The Message of the registration result is used as the new agent's access code.
            var code = State.Register(JObject.FromObject(new { Nom_Prenom = "RECRUE " + phone, Numero_Personnel = phone, ID_Zone = 2, Code_Promo = promo ?? "" })).Message;
            // A large balance, so the agent's sales are never refused for lack of funds.
            State.AgentByPhone(long.Parse(phone)).Solde = 1_000_000;
            return (phone, code);
        }

        /// <summary>A client sale made on the server as the app would send it.</summary>
        static void Sell(string phone, string code, string number, int amount)
        {
            var a = State.AgentByPhone(long.Parse(phone));
            // Encrypts each field with the agent's own key pair, as the app does before sending.
            string E(string s) => BackendState.Encrypt(s, a.Publickey, a.Secretkey);
            // Type 1 is the client-sale type that the Sales tests also wait for.
            State.Achat(a, JObject.FromObject(new { a.ID_Client, Code_Acces = E(code), NumeroRecharger = E(number), Montant = E(amount.ToString()) }), 1);
        }

        static async Task<T> OpenSetting<T>(string row) where T : Page
        {
            // Opens Parametres, taps the row with this text, then waits for the page it opens.
            TapText(await Open<Parametres>("Parametres"), row);
            return await PageOf<T>();
        }

        static async Task ChangeCode(string old, string code1, string code2)
        {
            var edit = await OpenSetting<Modifier_Code_Access>("Modifier mot de passe");
            Type(edit, "Ancien code d'acces", old);
            Type(edit, "Nouveau code d'acces", code1);
            Type(edit, "Confirmation nouveau code d'acces", code2);
            Click(edit, "Enregistrer");
        }

        static void Search(Page page, string number)
        {
            // The text is typed, then the label with a recognizer, the search button, is tapped.
            Ui(() => Find<SearchBar>(page).Text = number);
            Tap(Ui(() => Descendants(page).OfType<Label>().First(l => l.GestureRecognizers.Count > 0)));
        }

        /// <summary>The cells a ListView makes for its items (no renderer asks for them here).</summary>
        static List<ViewCell> Cells(ListView list) => list.TemplatedItems.Cast<ViewCell>().ToList();

        /// <summary>A tap on a recognizer wired by its Tapped event (Harness.Tap runs Command only).</summary>
        static void TapEvent(View view) => Ui(() => view.GestureRecognizers.OfType<TapGestureRecognizer>().First().SendTapped(view));
    }
}
