/*
 * Shows dialogs on one shared MainPage held in a static field. Message boxes use DisplayAlert.
 * Text input, file and folder pickers are pushed as pages onto that page's navigation stack. Each
 * picker's completion event first pops the page and then calls the caller's callback with true,
 * the chosen string and the caller's parameter. The picker paths never call the callback with
 * false.
 */
using SharpDepend;
using System;
using Xamarin.Forms;
using RaltaTo.Wrappers.Elements;
using PrireNex_3;

namespace RaltaTo.Wrappers
{
    public class DialogManager : IDialogManager
    {
        /// <summary>
        /// Shared by every instance, and every method dereferences it, so it must be assigned
        /// before the first dialog is requested.
        /// </summary>
        internal static MainPage _NavigationPage;
        /// <summary>
        /// Passed only to the open and save file dialogs; the other dialogs do not need it.
        /// </summary>
        App app;

        public DialogManager(App app)
        {
            this.app = app;
        }

        /// <summary>
        /// Returns before the user answers; the answer arrives later through result, on the
        /// continuation after the awaited alert.
        /// </summary>
        public override void Show(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result, object parameter)
        {
            ShowDialog(message, title, dialogButtons, dialogIcon, result, parameter);
        }

        /// <summary>
        /// async void so Show can return at once. Any exception, including the
        /// NotSupportedException for button sets other than OK, YesNo and ConfirmCancel, is swallowed by the catch
        /// below and never reaches the caller.
        /// </summary>
        async void ShowDialog(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result, object parameter)
        {
            try
            {
                switch (dialogButtons)
                {
                    case DialogButtons.OK:
                        // The OK alert is not awaited and result is never called for it, so
                        // callers get no signal when it closes.
                        _NavigationPage.DisplayAlert(title, message, "OK");
                        break;
                    case DialogButtons.YesNo:
                        // DisplayAlert yields true for the accept button, here "Yes", and false
                        // for "No".
                        bool res = await _NavigationPage.DisplayAlert(title, message, "Yes", "No");
                        if (result != null) result(res ? DialogButtonResult.Yes : DialogButtonResult.No, parameter);
                        break;
                    // Confirm and Cancel answer as Yes and No, as the exit prompt reads them.
                    case DialogButtons.ConfirmCancel:
                        bool confirmed = await _NavigationPage.DisplayAlert(title, message, "Confirm", "Cancel");
                        if (result != null) result(confirmed ? DialogButtonResult.Yes : DialogButtonResult.No, parameter);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Wraps an InputBox in a titled ContentPage. Unlike Show, result is not null-checked here
        /// and is invoked once per Done tap.
        /// </summary>
        public override void Input(string label, string title, string defaultInput, DialogInputDialoigCallback result, object parameter)
        {
            ContentPage page = new ContentPage();
            InputBox box = new InputBox(label, defaultInput);
            box.OnInputActionDone += async (string obj) =>
            {
                // Popping before the callback means the callback already runs with the input page
                // gone from the stack.
                await _NavigationPage.Navigation.PopAsync();
                result(true, obj, parameter);
            };

            page.Title = title;
            page.Content = box;

            // The push is not awaited, so Input returns as soon as the navigation has started.
            _NavigationPage.Navigation.PushAsync(page);
        }

        public override void OpenFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            ContentPage page = new ContentPage();
            OpenFileDialog box = new OpenFileDialog(app, title, extensions, defaultPath, Manager.FileManager);
            box.OnFileActionDone += async (string obj) =>
            {
                await _NavigationPage.Navigation.PopAsync();
                result(true, obj, parameter);
            };

            // The page title comes from the dialog box, not directly from the title argument.
            page.Title = box.Title;
            page.Content = box;

            _NavigationPage.Navigation.PushAsync(page);
        }

        public override void SaveFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            ContentPage page = new ContentPage();
            SaveFileDialog box = new SaveFileDialog(app, title, extensions, defaultPath, Manager.FileManager);
            box.OnFileActionDone += async (string obj) =>
            {
                await _NavigationPage.Navigation.PopAsync();
                result(true, obj, parameter);
            };

            page.Title = box.Title;
            page.Content = box;

            _NavigationPage.Navigation.PushAsync(page);
        }

        public override void OpenFolder(string title, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            // No ContentPage wrapper here: the folder dialog is pushed itself, so it has to be a
            // Page.
            OpenFolderDialog box = new OpenFolderDialog(title, defaultPath, Manager.FileManager);
            box.OnFileActionDone += async (string obj) =>
            {
                await _NavigationPage.Navigation.PopAsync();
                result(true, obj, parameter);
            };

            _NavigationPage.Navigation.PushAsync(box);
        }
    }

}
