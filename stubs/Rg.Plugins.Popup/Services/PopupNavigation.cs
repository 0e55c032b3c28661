// Stand-in for Rg.Plugins.Popup's PopupNavigation service (PopupNavigation.Instance). It keeps
// the popup stack; every push and pop runs on the UI thread (marshalled with Device when called
// from another thread) and the returned task completes once it is done. A pushed page gets
// Application.Current as Parent (so resources resolve), IsPlatformEnabled (so DisplayAlert
// works on it) and its Appearing; a popped page gets its Disappearing.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rg.Plugins.Popup.Pages;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Services
{
    public class PopupNavigation
    {
        private readonly List<PopupPage> stack = new List<PopupPage>();

        public static PopupNavigation Instance { get; } = new PopupNavigation();

        /// <summary>A copy of the shown popups, bottom first (the last one is on top).</summary>
        public IReadOnlyList<PopupPage> PopupStack
        {
            get
            {
                lock (stack)
                {
                    return stack.ToList();
                }
            }
        }

        public Task PushAsync(PopupPage page, bool animate = true)
        {
            if (page == null)
            {
                throw new ArgumentNullException(nameof(page));
            }
            return OnUiThread(() =>
            {
                lock (stack)
                {
                    if (stack.Contains(page))
                    {
                        throw new InvalidOperationException("The page is already in the popup stack.");
                    }
                    stack.Add(page);
                }
                if (Application.Current != null)
                {
                    page.Parent = Application.Current;
                }
                page.IsPlatformEnabled = true;
                ((IPageController)page).SendAppearing();
            });
        }

        /// <summary>Removes the top popup; fails when no popup is shown.</summary>
        public Task PopAsync(bool animate = true)
        {
            return OnUiThread(() =>
            {
                PopupPage page;
                lock (stack)
                {
                    if (stack.Count == 0)
                    {
                        throw new InvalidOperationException("No popup in the popup stack.");
                    }
                    page = stack[stack.Count - 1];
                }
                Remove(page);
            });
        }

        /// <summary>Removes every popup, top first; fails when no popup is shown.</summary>
        public Task PopAllAsync(bool animate = true)
        {
            return OnUiThread(() =>
            {
                List<PopupPage> pages;
                lock (stack)
                {
                    if (stack.Count == 0)
                    {
                        throw new InvalidOperationException("No popup in the popup stack.");
                    }
                    pages = stack.ToList();
                }
                pages.Reverse();
                foreach (var page in pages)
                {
                    Remove(page);
                }
            });
        }

        private void Remove(PopupPage page)
        {
            lock (stack)
            {
                if (!stack.Remove(page))
                {
                    return;
                }
            }
            ((IPageController)page).SendDisappearing();
            page.Parent = null;
        }

        // Runs the action on the UI thread; the task ends (or fails) when the action has run.
        // Continuations never run inline on the UI thread.
        private static Task OnUiThread(Action action)
        {
            if (!Device.IsInvokeRequired)
            {
                try
                {
                    action();
                    return Task.CompletedTask;
                }
                catch (Exception ex)
                {
                    return Task.FromException(ex);
                }
            }
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Device.BeginInvokeOnMainThread(() =>
            {
                try
                {
                    action();
                    done.SetResult(true);
                }
                catch (Exception ex)
                {
                    done.SetException(ex);
                }
            });
            return done.Task;
        }
    }
}
