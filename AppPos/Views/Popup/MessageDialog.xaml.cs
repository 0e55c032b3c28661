/*
 * Shows a modal popup with an icon picked by an integer type, and either a plain message or a
 * two-column grid parsed from that message, plus an OK button and an optional Cancel button. The
 * static helpers build the dialog and push it onto the main page's popup stack without awaiting.
 * The constructor calls Setup, which fills the XAML controls and attaches the button handlers.
 * Each button closes the popup first and only then runs its optional callback.
 */
using Rg.Plugins.Popup.Extensions;
using Rg.Plugins.Popup.Pages;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;
using AppPos.ViewsModels;
using Xamarin.Forms.Shapes;

namespace AppPos.Views.Popup {
    [XamlCompilation(XamlCompilationOptions.Compile)]


    public partial class MessageDialog : PopupPage {


        /// <summary>
        /// InitializeComponent must run before Setup, because Setup uses the named XAML controls
        /// (image, MessageGrille, MessageTxt, the buttons), which only exist once it has run.
        /// </summary>
        public MessageDialog(int Type, string message, bool ShowCancel, bool Grille = false, Action OkAction = null, Action CancelAction = null) {
            InitializeComponent();

           Setup(Type, message, ShowCancel, Grille, OkAction, CancelAction);
        }
        /// <summary>
        /// In grid mode, the first '@' segment always becomes a caption spanning both columns. Each
        /// later segment is split on '&amp;' into a left and right label, so each of them needs an
        /// '&amp;', because ls[1] is read.
        /// </summary>
        void Setup1(int Type, string message, bool ShowCancel, bool Grille, Action okAction, Action cancelAction) {

                this.CloseWhenBackgroundIsClicked = false;
                image.Data = MessageDialogType.Get_Data(Type);
                image.Fill = MessageDialogType.Get_Color(Type);
                if (Grille) {
                    MessageTxt.IsVisible = false;
                    MessageGrille.IsVisible = true;

                    string[] strings = message.Split('@');
                    int c = 0;

                    foreach (var str in strings) {

                        MessageGrille.RowDefinitions.Add(new RowDefinition());
                        if (c == 0) {

                            Label l = new Label() { Text = str };
                            l.Style = (Style)Application.Current.Resources["GridCaption"];

                            MessageGrille.Children.Add(l, 0, 2, c, 1);

                        } else {
                            string[] ls = str.Split('&');
                            Label l = new Label() { Text = ls[0] };
                            l.Style = (Style)Application.Current.Resources["GridCaption"];

                            Label F = new Label() { Text = ls[1] };
                            F.Style = (Style)Application.Current.Resources["GridCaption"];

                            MessageGrille.Children.Add(l, 0, c);
                            MessageGrille.Children.Add(F, 1, c);
                        }
                        c++;

                    }

                } else {
                    MessageTxt.IsVisible = true;
                    MessageGrille.IsVisible = false;
                    this.MessageTxt.Text = message;
                }
                this.CancelBtn.IsVisible = ShowCancel;
                this.OkBtn.Clicked += async (s, e) => {
                    // With ConfigureAwait(false), okAction may run off the UI thread after the
                    // popup is removed.
                    await this.Navigation.PopPopupAsync().ConfigureAwait(false);
                    okAction?.Invoke();
                };
                CancelBtn.Clicked += async (s, e) => {
                    await this.Navigation.PopPopupAsync().ConfigureAwait(false);
                    cancelAction?.Invoke();
                };
            
            
        }

        void Setup(int Type, string message, bool ShowCancel, bool Grille, Action okAction, Action cancelAction) {
            // Any exception raised while building, such as Split on a null message in grid mode,
            // is caught and discarded. The constructor still returns a dialog with whatever was
            // set before the failure.
            try {

                // Tapping outside the popup does not close it, so the dialog ends only through OK
                // or Cancel.
                this.CloseWhenBackgroundIsClicked = false;
                // Both lookups use the same Type, so the icon path and its fill colour stay
                // paired.
                image.Data = MessageDialogType.Get_Data(Type);
                image.Fill = MessageDialogType.Get_Color(Type);
                if (Grille) {
                    MessageTxt.IsVisible = false;
                    MessageGrille.IsVisible = true;

                    // Example: "Total@Name&Bob@Sum&12" gives three rows: "Total" as a full-width
                    // caption, then Name|Bob and Sum|12.
                    string[] strings = message.Split('@');
                    int c = 0;

                    foreach (var str in strings) {

                        // A row definition is added for every segment before its labels are
                        // placed, so row c exists when they are attached.
                        MessageGrille.RowDefinitions.Add(new RowDefinition());

                            string[] ls = str.Split('&');
                        // A segment without an '&' is shown as a caption, like a "fusion" one.
                        if (ls.Length == 1 || ls[1].Replace(" ", "").Equals("fusion")) {

                            Label l = new Label() { Text = ls[0] };
                            l.Style = (Style)Application.Current.Resources["GridCaption"];

                            Grid.SetRow(l, c);
                            Grid.SetColumn(l, 0);
                            Grid.SetColumnSpan(l, 2);

                            MessageGrille.Children.Add(l);


                        } else {
                           

                            Label l = new Label() { Text = ls[0] };
                            l.Style = (Style)Application.Current.Resources["GridCaption"];

                            Label F = new Label() { Text = ls[1] };
                            F.Style = (Style)Application.Current.Resources["GridCaption"];

                            MessageGrille.Children.Add(l, 0, c);
                            MessageGrille.Children.Add(F, 1, c);
                        }
                        c++;

                    }

                } else {
                    MessageTxt.IsVisible = true;
                    MessageGrille.IsVisible = false;
                    this.MessageTxt.Text = message;
                }
                // Handlers are attached with +=, and Setup runs once per instance from the
                // constructor, so each button gets exactly one handler.
                this.CancelBtn.IsVisible = ShowCancel;
                this.OkBtn.Clicked += async (s, e) => {
                    // The popup is popped before the action runs, so an action that opens another
                    // popup does not stack it under this one. The action runs on the UI thread.
                    await this.Navigation.PopPopupAsync();
                    okAction?.Invoke();
                };
                CancelBtn.Clicked += async (s, e) => {
                    await this.Navigation.PopPopupAsync();
                    cancelAction?.Invoke();
                };
            } catch (Exception) {
                
            }
        }

        /// <summary>
        /// Shows a single-button dialog in text mode. The push is not awaited, so this returns
        /// before the popup appears.
        /// </summary>
        public static void Show(int Type, string message, Action OkAction = null) {
            MessageDialog alert = new MessageDialog(Type, message, false, OkAction: OkAction);


            Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(alert);
        }
        /// <summary>
        /// Type selects the icon path and colour through MessageDialogType,
        /// and it is not shown as text.
        /// </summary>
        public static void Show(int Type, string message, bool ShowCancel, Action OkAction, Action CancelAction, bool Grille = false) {
            // Passing Grille as true turns the message into the '@'/'&' grid built in Setup.
            MessageDialog alert = new MessageDialog(Type, message, ShowCancel, Grille, OkAction, CancelAction);
            Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(alert);
        }
        /// <summary>
        /// Builds the same single-button, text-mode dialog as the first Show overload. The caller's
        /// Type still decides the icon and colour.
        /// </summary>
        public static void Warning(int Type, string message, Action OkAction = null) {
            MessageDialog alert = new MessageDialog(Type, message, false, OkAction: OkAction);


            Xamarin.Forms.Application.Current.MainPage.Navigation.PushPopupAsync(alert);
        }

    }
}
