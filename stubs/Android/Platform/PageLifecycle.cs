// Stand-in for the page lifecycle the Forms Android renderers drive: which pages are on screen,
// and their Appearing/Disappearing. The pages on screen are computed from the Application
// (MainPage or the top modal page, then down through NavigationPage, Shell, FlyoutPage and
// TabbedPage to the visible page), after every change of MainPage, modal push/pop, NavigationPage
// push/pop, Shell CurrentItem (ShellItem, ShellSection, ShellContent) and Shell navigation.
// Pages that leave get SendDisappearing (top first), pages that arrive get IsPlatformEnabled and
// SendAppearing (outer first). A Shell's current ShellContent page is created here, as a renderer
// would, through IShellContentController.GetOrCreateContent().
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace Xamarin.Forms.Platform.Android
{
    internal sealed class PageLifecycle
    {
        private readonly Application application;
        private readonly List<Page> visible = new List<Page>();
        private readonly HashSet<object> hooked = new HashSet<object>();
        private bool attached = true;
        private bool updating;
        private bool again;

        public PageLifecycle(Application application)
        {
            this.application = application;
            application.PropertyChanged += OnApplicationPropertyChanged;
            application.ModalPushed += OnModal;
            application.ModalPopped += OnModal;
        }

        /// <summary>The page on top (the last page given its appearing), or null.</summary>
        public Page TopPage => visible.LastOrDefault(p => !IsContainer(p));

        /// <summary>Stops following the application; the pages on screen disappear.</summary>
        public void Detach()
        {
            attached = false;
            application.PropertyChanged -= OnApplicationPropertyChanged;
            application.ModalPushed -= OnModal;
            application.ModalPopped -= OnModal;
            for (int i = visible.Count - 1; i >= 0; i--)
                ((IPageController)visible[i]).SendDisappearing();
            visible.Clear();
        }

        private void OnApplicationPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                Update();
        }

        private void OnModal(object sender, System.EventArgs e) => Update();

        /// <summary>Brings the lifecycle of the pages up to date with what is on screen.</summary>
        public void Update()
        {
            if (!attached)
                return;
            if (!UiThread.Instance.IsCurrent)
            {
                UiThread.Instance.Post(Update);
                return;
            }
            if (updating)
            {
                // A page's OnAppearing/OnDisappearing navigated: go round again when it returns.
                again = true;
                return;
            }
            updating = true;
            try
            {
                do
                {
                    again = false;
                    UpdateOnce();
                }
                while (again && attached);
            }
            finally
            {
                updating = false;
            }
        }

        private void UpdateOnce()
        {
            var now = new List<Page>();
            Collect(TopRoot(), now);

            for (int i = visible.Count - 1; i >= 0; i--)
            {
                var page = visible[i];
                if (now.Contains(page))
                    continue;
                visible.RemoveAt(i);
                ((IPageController)page).SendDisappearing();
            }

            // Enabled first: Forms passes a container's appearing on to its current page.
            foreach (var page in now)
                page.IsPlatformEnabled = true;

            foreach (var page in now)
            {
                if (again || !attached)
                    return;
                if (visible.Contains(page))
                    continue;
                visible.Add(page);
                ((IPageController)page).SendAppearing();
                if (!IsContainer(page))
                    AndroidHost.RaisePageAppeared(page);
            }
        }

        private Page TopRoot()
        {
            var main = application.MainPage;
            var modals = main?.Navigation.ModalStack;
            return modals != null && modals.Count > 0 ? modals[modals.Count - 1] : main;
        }

        private static bool IsContainer(Page page) =>
            page is NavigationPage || page is Shell || page is FlyoutPage || page is MultiPage<Page>;

        private void Collect(Page page, List<Page> into)
        {
            if (page == null || into.Contains(page))
                return;
            into.Add(page);
            Hook(page);
            switch (page)
            {
                case Shell shell:
                    var section = shell.CurrentItem?.CurrentItem;
                    var content = section?.CurrentItem;
                    Page shown = content == null ? null : ((IShellContentController)content).GetOrCreateContent();
                    if (section != null && section.Stack.Count > 1)
                        shown = section.Stack[section.Stack.Count - 1];
                    Collect(shown, into);
                    break;
                case FlyoutPage flyout:
                    Collect(flyout.Flyout, into);
                    Collect(flyout.Detail, into);
                    break;
                case IPageContainer<Page> container:
                    Collect(container.CurrentPage, into);
                    break;
            }
        }

        private void Hook(Element element)
        {
            if (!hooked.Add(element))
                return;
            switch (element)
            {
                case NavigationPage navigation:
                    navigation.Pushed += (s, e) => Update();
                    navigation.Popped += (s, e) => Update();
                    navigation.PoppedToRoot += (s, e) => Update();
                    break;
                case Shell shell:
                    shell.PropertyChanged += OnCurrentItemChanged;
                    shell.Navigated += (s, e) => Update();
                    shell.DescendantAdded += (s, e) => HookShellPart(e.Element);
                    foreach (var item in shell.Items)
                    {
                        HookShellPart(item);
                        foreach (var section in item.Items)
                            HookShellPart(section);
                    }
                    break;
                case MultiPage<Page> multi:
                    multi.CurrentPageChanged += (s, e) => Update();
                    break;
                case FlyoutPage flyout:
                    flyout.PropertyChanged += (s, e) =>
                    {
                        if (e.PropertyName == nameof(FlyoutPage.Detail) || e.PropertyName == nameof(FlyoutPage.Flyout))
                            Update();
                    };
                    break;
            }
        }

        private void HookShellPart(Element element)
        {
            if ((element is ShellItem || element is ShellSection) && hooked.Add(element))
                element.PropertyChanged += OnCurrentItemChanged;
        }

        private void OnCurrentItemChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentItem")
                Update();
        }
    }
}
