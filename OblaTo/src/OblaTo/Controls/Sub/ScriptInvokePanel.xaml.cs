/*
 * Lets the user name a script method in a text box and call it through a ScriptInvoke object. The
 * text box keeps the object's InvokeMethod in sync. The Call button writes the result, or "null",
 * to the script editor's output. The Remove button raises OnRemove with this panel so the owner
 * can remove it.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using RaltaTo.Core.Album;
using ValraVo.Scripts;
using PrireNex_3_WindowsDesktop.Controls;

namespace OblaTo.Controls.Sub
{
    /// <summary>
    /// Interaction logic for ScriptInvokePanel.xaml
    /// </summary>
    public partial class ScriptInvokePanel : UserControl
    {
        public event Action<ScriptInvokePanel> OnRemove;

        public ScriptInvoke CurrentScriptInvoke { get; private set; }

        private ZScriptEditor mDockScriptEditor;

        public ScriptInvokePanel(ZScriptEditor dockScriptEditor, ScriptInvoke scriptInvoke)
        {
            mDockScriptEditor = dockScriptEditor;
            // TextChanged can fire during InitializeComponent, before CurrentScriptInvoke is set,
            // which is why that handler checks for null.
            InitializeComponent();
            CurrentScriptInvoke = scriptInvoke;
            // Copies the text box's initial text so the method name is set even if the user never
            // edits it.
            CurrentScriptInvoke.InvokeMethod = CallMethodTextbox.Text;
        }

        private void Call_Click(object sender, RoutedEventArgs e)
        {
            object result = CurrentScriptInvoke.Invoke();
            string resultString = result == null ? "null" : result.ToString();
            mDockScriptEditor.Output.AppendText("Invoke result: " + resultString + "\n");
        }

        private void Remove_Click(object sender, RoutedEventArgs e)
        {
            // Passes this panel, so a single handler can tell which panel asked to be removed.
            OnRemove.Invoke(this);
        }

        private void CallMethodTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            if(CurrentScriptInvoke != null)
            {
                CurrentScriptInvoke.InvokeMethod = CallMethodTextbox.Text;
            }
        }
    }
}
