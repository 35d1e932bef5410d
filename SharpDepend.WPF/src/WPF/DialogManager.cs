/*
 * Maps the application's dialog requests onto Windows Forms message boxes and file and folder
 * pickers, and onto a WPF InputDialog for text entry. Every method shows its dialog modally on the
 * calling thread. Each method then reports the outcome through the supplied callback, passing the
 * caller's parameter object back unchanged. Button, icon and answer values are translated between
 * the application's enums and the Windows Forms ones, and unmapped values fall back to defaults.
 */
using System;
using System.Windows.Forms;
using SharpDepend.WPF.Controls.Windows;

namespace SharpDepend.WPF
{
    internal class DialogManager : IDialogManager
    {
        /// <summary>
        /// Runs the action at once on the calling thread with no dispatching, so Show returns only
        /// after the message box has closed and the callback has run.
        /// </summary>
        private void Invoke(Action action)
        {
            action.Invoke();
        }

        public override void Show(string message, string title, DialogButtons dialogButtons, DialogIcon dialogIcon, DialogResultCallback result, object parameter)
        {
            Invoke(delegate()
            {

                // Only OK and YesNo are translated; any other DialogButtons value keeps the OK
                // default.
                MessageBoxButtons buttons = MessageBoxButtons.OK;
                switch (dialogButtons)
                {
                    case DialogButtons.OK:
                        buttons = MessageBoxButtons.OK;
                        break;
                    case DialogButtons.YesNo:
                        buttons = MessageBoxButtons.YesNo;
                        break;
                }
                // Warning maps to the Exclamation icon; any value other than None or Warning shows
                // no icon.
                MessageBoxIcon icon = MessageBoxIcon.None;
                switch (dialogIcon)
                {
                    case DialogIcon.None:
                        icon = MessageBoxIcon.None;
                        break;
                    case DialogIcon.Warning:
                        icon = MessageBoxIcon.Exclamation;
                        break;
                }

                var answer = MessageBox.Show(message, title, buttons, icon);
                // Any answer other than OK or Yes, such as No from a YesNo box, is reported as
                // Cancel.
                DialogButtonResult buttonResult = DialogButtonResult.Cancel;
                switch (answer)
                {
                    case System.Windows.Forms.DialogResult.OK:
                        buttonResult = DialogButtonResult.OK;
                        break;
                    case System.Windows.Forms.DialogResult.Yes:
                        buttonResult = DialogButtonResult.Yes;
                        break;
                }
                // A null callback is allowed here, so a caller can show a message without waiting
                // for an answer.
                if (result != null)
                    result.Invoke(buttonResult, parameter);
            });
        }

        public override void OpenFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            System.Windows.Forms.OpenFileDialog open = new System.Windows.Forms.OpenFileDialog();
            // The extensions string is used directly as the Windows Forms filter, so it must be in
            // that format, for example "Text|*.txt"; a malformed string makes the setter throw.
            open.Filter = extensions;
            if (defaultPath != null)
                open.InitialDirectory = defaultPath;
            if (open.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                result(true, open.FileName, parameter);
                return;
            }
            // The callback runs on cancel too, with false and whatever FileName holds.
            result(false, open.FileName, parameter);
        }

        public override void SaveFile(string title, string extensions, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            System.Windows.Forms.SaveFileDialog save = new System.Windows.Forms.SaveFileDialog();
            save.Filter = extensions;
            if (defaultPath != null)
                save.InitialDirectory = defaultPath;
            if (save.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                result(true, save.FileName, parameter);
                return;
            }
            result(false, save.FileName, parameter);
        }

        public override void OpenFolder(string title, string defaultPath, DialogOpenSaveFileDialoigCallback result, object parameter)
        {
            System.Windows.Forms.FolderBrowserDialog folderBrowserDialog = new System.Windows.Forms.FolderBrowserDialog();
            if (folderBrowserDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                result(true, folderBrowserDialog.SelectedPath, parameter);
                return;
            }
            // On cancel the callback gets false together with the current SelectedPath.
            result(false, folderBrowserDialog.SelectedPath, parameter);
        }

        public override void Input(string label, string title, string defaultInput, DialogInputDialoigCallback result, object parameter)
        {
            // The dialog is given the callback and parameter as well; after it closes, the result
            // is reported here from the text box contents. WPF ShowDialog returns a nullable bool,
            // so only an explicit true counts as accepted.
            InputDialog input = new InputDialog(label, title, defaultInput, result, parameter);
            if (input.ShowDialog() == true)
            {
                result(true, input.Input.Text, parameter);
                return;
            }
            result(false, input.Input.Text, parameter);
        }
    }
}
