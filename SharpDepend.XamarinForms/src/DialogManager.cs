/*
 * Implements the dialog manager with page alerts and a pushed input page on the page given at
 * construction. Show hands off to an async void helper, so it returns before the user answers and
 * any callback runs later. Input pushes a page holding an InputBox and pops it when Done is
 * pressed. The file and folder dialogs throw NotSupportedException.
 */
using System;
using Xamarin.Forms;

namespace SharpDepend.XamarinForms
{
    public class DialogManager : IDialogManager
    {
        internal Page _NavigationPage;

        public DialogManager(Page navigationPage)
        {
            _NavigationPage = navigationPage;
        }

        public override void Show(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result, object parameter)
        {
            ShowDialog(message, title, dialogButtons, dialogIcon, result, parameter);
        }

        /// <summary>
        /// Any exception, including the NotSupportedException below, is caught and dropped, so an
        /// unsupported button set shows nothing and never calls the callback.
        /// </summary>
        private async void ShowDialog(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result, object parameter)
        {
            try
            {
                 switch (dialogButtons)
                {
                    case DialogButtons.Ok:
                        // Not awaited and no callback, so the caller is never told when the OK
                        // alert is dismissed.
                        _NavigationPage.DisplayAlert(title, message, "OK");
                        break;
                    case DialogButtons.YesNo:
                        var res = await _NavigationPage.DisplayAlert(title, message, "Yes", "No");
                        if (result != null)
                            result(res? DialogButtonResult.First : DialogButtonResult.Second, parameter);
                        break;
                    default:
                        throw new NotSupportedException();
                }
            }
            catch (Exception)
            {
            }
        }

        public override void Input(string label, string title, string defaultInput, DialogInputDialoigCallback result, object parameter)
        {
            var page = new ContentPage();
            var inputBox = new Controls.InputBox(label, defaultInput);
            inputBox.OnInputActionDone += (obj) =>
                {
                    // The callback always gets true with the entered text and runs before the page
                    // is popped. The result is null-checked in Show but not here.
                    result(true, obj, parameter);
                    _NavigationPage.Navigation.PopAsync();
                };
            page.Title = title;
            page.Content = inputBox;
            _NavigationPage.Navigation.PushAsync(page);
        }

        public override void OpenFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            throw new NotSupportedException();
        }
        public override void SaveFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            throw new NotSupportedException();
        }
        public override void OpenFolder(string title, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            throw new NotSupportedException();
        }
    }
}
