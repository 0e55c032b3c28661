// Stand-in for Android itself as seen by the app (the system that starts activities, sends them
// to the background and shows dialogs), and the test surface of this stand-in. It has no
// counterpart in Xamarin.Forms or Mono.Android. Everything here is public static:
//
//   string DataFolder                       $APPPOS_DATA when set, else LocalApplicationData/AppPos
//                                           (Application.Properties and isolated storage live here).
//   Task<TActivity> Start<TActivity>() where TActivity : Activity, new()
//                                           starts an activity as Android does, on the UI thread
//                                           (created on first use): a running activity is
//                                           finished first; then new TActivity(), OnCreate(null),
//                                           OnStart, OnResume. Completes when OnResume returns
//                                           (a Forms app's OnStart has run by then).
//   Task Sleep()                            the user leaves the app: OnPause, OnStop (-> SendSleep).
//   Task Resume()                           the user comes back: OnRestart, OnStart, OnResume (-> SendResume).
//   Task Finish()                           the activity is finished: OnPause, OnStop, OnDestroy.
//   Activity Activity                       the current activity (null before Start).
//   Xamarin.Forms.Application Application   the application it loaded (LoadApplication).
//   Page CurrentPage                        the last page that appeared (not NavigationPage, Shell,
//                                           FlyoutPage or TabbedPage themselves); popups are not pages
//                                           of this host.
//   event Action<Page> PageAppeared         raised on the UI thread for each such page given its
//                                           appearing (after its OnAppearing).
//   Task<TPage> WaitForPage<TPage>(TimeSpan? timeout = null) where TPage : Page
//                                           CurrentPage when it is a TPage, else the next TPage
//                                           that appears; TimeoutException after timeout (default 30 s).
//   void Invoke(Action)  /  T Invoke<T>(Func<T>)
//                                           runs on the UI thread, blocking the caller until done
//                                           (inline when called on the UI thread).
//   Task InvokeAsync(Func<Task>)  /  Task<T> InvokeAsync<T>(Func<Task<T>>)
//                                           runs on the UI thread; completes when the returned task does.
//   Func<AlertArguments, bool> AlertAnswerer          the user's answer to DisplayAlert
//                                           (default: accept, i.e. true when there is an accept button).
//   event Action<AlertArguments> AlertShown raised for each DisplayAlert, before it is answered.
//   IReadOnlyList<AlertArguments> Alerts    every alert shown so far (Title, Message, Accept, Cancel);
//   void ClearAlerts()                      empties it.
//   Action<string> Log                      where alerts, Device.OpenUri and
//                                           UI-thread exceptions are written (default Console.WriteLine;
//                                           null = silent).
//   event Action<Exception> UnhandledException   an exception escaped a UI-thread callback (Android
//                                           would crash; here it is logged and the loop goes on).
// Answers are given on the UI thread after the call that showed the dialog has returned, as a user
// would tap later.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms.Internals;
using Activity = global::Android.App.Activity;

namespace Xamarin.Forms.Platform.Android
{
    public static class AndroidHost
    {
        private static readonly object DialogSubscriber = new object();
        private static readonly List<AlertArguments> alerts = new List<AlertArguments>();
        private static volatile Activity activity;
        private static volatile Application application;
        private static volatile Page currentPage;

        public static string DataFolder
        {
            get
            {
                var folder = Environment.GetEnvironmentVariable("APPPOS_DATA");
                return string.IsNullOrEmpty(folder)
                    ? System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "AppPos")
                    : folder;
            }
        }

        public static Activity Activity => activity;

        public static Application Application => application;

        public static Page CurrentPage => currentPage;

        public static event Action<Page> PageAppeared;

        public static event Action<AlertArguments> AlertShown;

        public static event Action<Exception> UnhandledException;

        public static Func<AlertArguments, bool> AlertAnswerer { get; set; } = a => a.Accept != null;

        public static Action<string> Log { get; set; } = Console.WriteLine;

        public static IReadOnlyList<AlertArguments> Alerts
        {
            get
            {
                lock (alerts)
                    return alerts.ToArray();
            }
        }

        public static void ClearAlerts()
        {
            lock (alerts)
                alerts.Clear();
        }

        public static Task<TActivity> Start<TActivity>() where TActivity : Activity, new() =>
            InvokeAsync(() =>
            {
                var running = activity;
                if (running != null && !running.IsDestroyed)
                    TearDown(running);
                var started = new TActivity();
                activity = started;
                application = null;
                currentPage = null;
                started.PerformCreate(null);
                started.PerformStart();
                started.PerformResume();
                return Task.FromResult(started);
            });

        public static Task Sleep() => InvokeAsync(() =>
        {
            var running = RunningActivity();
            running.PerformPause();
            running.PerformStop();
            return Task.CompletedTask;
        });

        public static Task Resume() => InvokeAsync(() =>
        {
            var running = RunningActivity();
            running.PerformRestart();
            running.PerformStart();
            running.PerformResume();
            return Task.CompletedTask;
        });

        public static Task Finish() => InvokeAsync(() =>
        {
            var running = activity;
            if (running != null && !running.IsDestroyed)
                TearDown(running);
            return Task.CompletedTask;
        });

        public static void Invoke(Action action) => Invoke(() => { action(); return 0; });

        public static T Invoke<T>(Func<T> func)
        {
            T result = default;
            UiThread.Instance.Send(_ => result = func(), null);
            return result;
        }

        public static Task InvokeAsync(Func<Task> func) => InvokeAsync(async () => { await func(); return 0; });

        public static Task<T> InvokeAsync<T>(Func<Task<T>> func)
        {
            var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
            UiThread.Instance.Post(async () =>
            {
                try { done.SetResult(await func()); }
                catch (Exception e) { done.SetException(e); }
            });
            return done.Task;
        }

        public static async Task<TPage> WaitForPage<TPage>(TimeSpan? timeout = null) where TPage : Page
        {
            var found = new TaskCompletionSource<TPage>(TaskCreationOptions.RunContinuationsAsynchronously);
            Action<Page> onAppeared = page =>
            {
                if (page is TPage wanted)
                    found.TrySetResult(wanted);
            };
            PageAppeared += onAppeared;
            try
            {
                if (currentPage is TPage already)
                    return already;
                var limit = timeout ?? TimeSpan.FromSeconds(30);
                if (await Task.WhenAny(found.Task, Task.Delay(limit)) != found.Task)
                    throw new TimeoutException($"No {typeof(TPage).Name} appeared within {limit}; the current page is {currentPage?.GetType().Name ?? "none"}.");
                return await found.Task;
            }
            finally
            {
                PageAppeared -= onAppeared;
            }
        }

        // ---- called by the rest of the stand-in ----

        internal static void SetCurrent(FormsAppCompatActivity host)
        {
            activity = host;
            application = host.Application;
        }

        internal static void RaisePageAppeared(Page page)
        {
            currentPage = page;
            try
            {
                PageAppeared?.Invoke(page);
            }
            catch (Exception e)
            {
                ReportUnhandled(e);
            }
        }

        internal static void WriteLog(string line) => Log?.Invoke(line);

        internal static void ReportUnhandled(Exception e)
        {
            WriteLog("Unhandled exception on the UI thread: " + e);
            UnhandledException?.Invoke(e);
        }

        /// <summary>Application.Quit: the activity is finished.</summary>
        internal static void Quit()
        {
            WriteLog("Application.Quit");
            UiThread.Instance.Post(() =>
            {
                var running = activity;
                if (running != null && !running.IsDestroyed)
                    TearDown(running);
            });
        }

        /// <summary>Activity.Finish called by the app: Android then pauses, stops and destroys it.</summary>
        internal static void Finishing(Activity finishing) =>
            UiThread.Instance.Post(() =>
            {
                if (!finishing.IsDestroyed)
                    TearDown(finishing);
            });

        internal static void SubscribeDialogs()
        {
            MessagingCenter.Subscribe<Page, AlertArguments>(DialogSubscriber, Page.AlertSignalName, (page, args) =>
            {
                lock (alerts)
                    alerts.Add(args);
                AlertShown?.Invoke(args);
                UiThread.Instance.Post(() =>
                {
                    bool answer = false;
                    try { answer = AlertAnswerer(args); }
                    finally
                    {
                        WriteLog($"Alert: {args.Title} | {args.Message} [{args.Accept}/{args.Cancel}] -> {answer}");
                        args.SetResult(answer);
                    }
                });
            });
        }

        private static Activity RunningActivity() =>
            activity is Activity running && !running.IsDestroyed
                ? running
                : throw new InvalidOperationException("No activity is running: call Start first.");

        private static void TearDown(Activity running)
        {
            running.PerformPause();
            running.PerformStop();
            running.PerformDestroy();
        }
    }
}
