using System.Reflection;
using AppPos.Droid;
using AppPos.Server;
using Microsoft.AspNetCore.Builder;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

// The app keeps its state in statics (as on a phone, one app per process): one test at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AppPos.Tests
{
    /// <summary>
    /// Starts stubs/Server in-process once, and the app the way the launcher does (fresh data
    /// folder, server settings, MainActivity); then drives pages, popups and dialogs as a user.
    /// </summary>
    public static class Harness
    {
        public const string Agent = "622000001", AgentCode = "1234";
        static readonly Lazy<Task<WebApplication>> server = new(async () =>
        {
            var app = BackendServer.Create(new[] { "--urls", "http://127.0.0.1:0" });
            await app.StartAsync();
            return app;
        });

        public static BackendState State => server.Value.Result.State();
        public static string Address => server.Value.Result.Address();

        /// <summary>A fresh phone: empty data folder, pointed at the server (or at nothing).</summary>
        public static async Task<Page> StartFresh(bool serverUp = true)
        {
            await server.Value;
            Environment.SetEnvironmentVariable("APPPOS_DATA", Directory.CreateTempSubdirectory("apppos-").FullName);
            StandIn.Reset();
            // A new process on a phone: the earlier app's hub connections and polling end with it,
            // and the HTTP clients are made again for the configured server.
            State.Hub.AbortAll();
            Models.Operation.IsUpdating = false;
            foreach (var name in new[] { "_httpClient", "_httpClientTV" })
                typeof(Service.ApiCaller).GetField(name, BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, null);
            AndroidHost.ClearAlerts();
            AppPos.Launcher.Program.PointAt(serverUp ? Address : "http://127.0.0.1:9/");
            return await Restart();
        }

        /// <summary>Starts MainActivity again on the same phone data.</summary>
        public static async Task<Page> Restart()
        {
            if (Popups().Count > 0) await PopupNavigation.Instance.PopAllAsync().ContinueWith(_ => { }); // may close meanwhile
            await AndroidHost.Start<MainActivity>();
            return await Until(() => AndroidHost.CurrentPage);
        }

        /// <summary>Fresh phone, logged in through the Login page: returns Home.</summary>
        public static async Task<Views.Home> LoggedIn(string phone = Agent, string code = AgentCode)
        {
            await StartFresh();
            await LogIn(phone, code);
            return await PageOf<Views.Home>();
        }

        public static async Task LogIn(string phone, string code, bool remember = false)
        {
            var login = await PageOf<Views.Login>();
            Type(login, "Téléphone ...", phone);
            Type(login, "Code d'acces", code);
            if (remember) Ui(() => Find<CheckBox>(login).IsChecked = true);
            Click(login, "Se connecter");
        }

        public static async Task<T> PageOf<T>() where T : Page => await Until(() => AndroidHost.CurrentPage as T);

        /// <summary>Waits until the function (run on the UI thread) gives a value.</summary>
        public static async Task<T> Until<T>(Func<T> value, int seconds = 20)
        {
            var end = DateTime.UtcNow.AddSeconds(seconds);
            while (true)
            {
                var v = Ui(value);
                if (v is bool b ? b : v != null) return v;
                if (DateTime.UtcNow > end) throw new TimeoutException("waited for " + typeof(T).Name + " on " + AndroidHost.CurrentPage?.GetType().Name + " / " + string.Join(", ", Popups().Select(p => p.GetType().Name)));
                await Task.Delay(50);
            }
        }

        public static T Ui<T>(Func<T> f) => AndroidHost.Invoke(f);
        public static void Ui(Action a) => AndroidHost.Invoke(a);

        public static IReadOnlyList<PopupPage> Popups() => PopupNavigation.Instance.PopupStack;

        public static async Task<T> Popup<T>() where T : PopupPage => await Until(() => Popups().LastOrDefault() as T);

        /// <summary>Waits for the MessageDialog on top, returns its text and taps OK (or Cancel).</summary>
        public static async Task<string> Dialog(bool ok = true)
        {
            var dialog = await Popup<Views.Popup.MessageDialog>();
            var text = Ui(() => dialog.FindByName<Label>("MessageTxt").IsVisible
                ? dialog.FindByName<Label>("MessageTxt").Text
                : string.Join(" | ", Descendants(dialog.FindByName<Grid>("MessageGrille")).OfType<Label>().Select(l => l.Text)));
            Ui(() => ((IButtonController)dialog.FindByName<Button>(ok ? "OkBtn" : "CancelBtn")).SendClicked());
            await Until(() => !Popups().Contains(dialog));
            return text;
        }

        public static IEnumerable<Element> Descendants(Element root)
        {
            var children = root is TableView table
                ? table.Root.SelectMany(section => section).OfType<ViewCell>().Select(cell => (Element)cell.View)
                : ((IElementController)root).LogicalChildren;
            foreach (var child in children)
            {
                yield return child;
                foreach (var d in Descendants(child)) yield return d;
            }
        }

        public static T Find<T>(Element root, Func<T, bool> which = null) where T : Element =>
            Ui(() => Descendants(root).OfType<T>().First(e => which == null || which(e)));

        /// <summary>Types into the entry whose placeholder (or the control's) is given.</summary>
        public static void Type(Element root, string placeholder, string text) => Ui(() =>
        {
            var entry = Descendants(root).OfType<Entry>().FirstOrDefault(e => e.Placeholder == placeholder)
                ?? Descendants(root).First(e => (e.GetType().GetProperty("Placeholder")?.GetValue(e) as string) == placeholder)
                   .Let(control => Descendants(control).OfType<Entry>().First());
            entry.Text = text;
        });

        public static void Click(Element root, string text) => Ui(() =>
            ((IButtonController)Descendants(root).OfType<Button>().First(b => b.Text == text)).SendClicked());

        public static void Click(Button button) => Ui(() => ((IButtonController)button).SendClicked());

        /// <summary>Taps the element's gesture (the n-th tap recognizer: single or double tap).</summary>
        public static void Tap(View view, int taps = 1) => Ui(() =>
        {
            var tap = view.GestureRecognizers.OfType<TapGestureRecognizer>().First(t => t.NumberOfTapsRequired == taps);
            tap.Command.Execute(tap.CommandParameter);
        });

        /// <summary>Taps the label with this text, or the first view holding it with a gesture.</summary>
        public static void TapText(Element root, string text) => Ui(() =>
        {
            var label = Descendants(root).OfType<Label>().First(l => l.Text == text || l.FormattedText?.Spans.Any(s => s.Text == text) == true);
            var span = label.FormattedText?.Spans.FirstOrDefault(s => s.Text == text && s.GestureRecognizers.Count > 0);
            View holder = label;
            while (span == null && !holder.GestureRecognizers.OfType<TapGestureRecognizer>().Any()) holder = (View)holder.Parent;
            var tap = (span?.GestureRecognizers ?? holder.GestureRecognizers).OfType<TapGestureRecognizer>().First();
            tap.Command.Execute(tap.CommandParameter);
        });

        /// <summary>The Home action button above the caption (Paiement, Pdv, Canal +, Client).</summary>
        public static View HomeAction(Views.Home home, string caption) => Ui(() =>
        {
            var label = Descendants(home).OfType<Label>().First(l => l.Text == caption);
            return ((Grid)label.Parent).Children.First(v => Grid.GetColumn(v) == Grid.GetColumn(label) && Grid.GetRow(v) == 0);
        });

        /// <summary>Selects the Shell tab (or flyout entry) with this title, as the tab bar or flyout does.</summary>
        public static async Task<T> Open<T>(string title) where T : Page
        {
            Ui(() =>
            {
                bool Holds(ShellSection s) => s.IsVisible && (s.Title == title || s.Items.Any(c => c.Title == title));
                var shell = Shell.Current;
                var item = shell.Items.First(i => i.IsVisible && i.Items.Any(Holds));
                var section = item.Items.First(Holds);
                section.CurrentItem = section.Items.FirstOrDefault(c => c.Title == title) ?? section.CurrentItem;
                item.CurrentItem = section;
                shell.CurrentItem = item;
            });
            return await Until(() => AndroidHost.CurrentPage is T p && ((IShellContentController)Shell.Current.CurrentItem.CurrentItem.CurrentItem).Page == p ? p : null);
        }

        /// <summary>A tap on a flyout entry or menu item, as the flyout does.</summary>
        public static void TapFlyoutItem(string title) => Ui(() =>
        {
            var shell = (IShellController)AndroidHost.Application.MainPage;
            shell.OnFlyoutItemSelected(shell.GenerateFlyoutGrouping().SelectMany(g => g).OfType<BaseShellItem>().First(i => i.Title == title));
        });

        /// <summary>A field the page or popup builds in code (no XAML name scope).</summary>
        public static T Field<T>(object owner, string name) =>
            (T)owner.GetType().GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(owner);

        static TOut Let<TIn, TOut>(this TIn value, Func<TIn, TOut> f) => f(value);
    }
}
