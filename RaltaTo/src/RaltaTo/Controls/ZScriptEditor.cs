/*
 * A grid page for editing scripts: a button row, a code editor and an output pane in the left
 * column, and a tree of scripts spanning all rows on the right. Initialize must run before any
 * button is used, since every handler goes through the stored application's script engine. Picking
 * a tree item only sets the engine's CurrentEditableScript. The editor changes only when
 * OnCurrentEditScriptChanged is called, and that method moves EditorMode to the new script and
 * loads its document. Edits flow back by copying the editor's whole document into the current
 * script on every text change.
 */
using System;
using System.Collections.Generic;
using SharpDepend.XamarinForms.Controls;
using Xamarin.Forms;
using RaltaTo.Classes;
using RaltaTo.Classes.Primitives;
using ValraVo;
using ValraVo.ApplicationInterface;
using ValraVo.Scripts;

namespace RaltaTo.Controls
{
    class ZScriptEditor : Grid, IScriptEditor, IPage
    {
        public string Name { get { return "ScriptEditor"; } }

        public string Image { get { return "Images/Icons/menu_scripts.png"; } }

        private IValraVoApplication mApplication;
        internal StackLayout Buttons = new StackLayout();
        internal NativeCodeEditor SyntaxEditor = new NativeCodeEditor();
        internal NativeCodeEditor Output = new NativeCodeEditor();
        /// <summary>
        /// Links each listed script to its tree item so OnScriptListRemove can find it; adding the
        /// same script twice throws from Dictionary.Add.
        /// </summary>
        private Dictionary<Script, TreeViewItem> mScripts = new Dictionary<Script, TreeViewItem>();

        internal TreeView AllScripts = new TreeView();
        private Script mCurrentScript;

        public ZScriptEditor()
        {
            // Row 0 holds the buttons (50 scaled units), row 1 gives the editor all remaining
            // height, and row 2 holds the output (70 scaled units).
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(XExt.XSize(this, 50), GridUnitType.Absolute) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) });
            RowDefinitions.Add(new RowDefinition() { Height = new GridLength(XExt.XSize(this, 70), GridUnitType.Absolute) });

            // Star weights 80 and 20 give the left column four fifths of the width and the script
            // tree one fifth.
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(80, GridUnitType.Star) });
            ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(20, GridUnitType.Star) });

            InitializeButtons();

            SyntaxEditor.TextChanged += TextEditor_TextChanged;

            SetRow(SyntaxEditor, 1);
            Children.Add(SyntaxEditor);

            SetRow(Output, 2);
            Children.Add(Output);

            // The tree is put in column 1 across all three rows, while the other children keep the
            // default column 0.
            SetRowSpan(AllScripts, 3);
            SetColumn(AllScripts, 1);
            Children.Add(AllScripts);
        }

        private void InitializeButtons()
        {
            Buttons.Orientation = StackOrientation.Horizontal;
            // No row or column is set, so the button strip lands in row 0, column 0.
            Children.Add(Buttons);

            ZButton button = new ZButton();
            button.Clicked += ButtonPlay_Click;
            button.Image = XamarinFormsHelper.ResourceImage("Images/Icons/musicmenu_play.png");
            Buttons.Children.Add(button);

            ZButton newScript = new ZButton();
            newScript.Clicked += Add_Clicked;
            newScript.Text = "Add script";
            Buttons.Children.Add(newScript);
        }

        private void TextEditor_TextChanged(object sender, string newText)
        {
            // Until a script has been loaded, edits are kept only in the editor.
            if (mCurrentScript != null)
            {
                mCurrentScript.ScriptDocument = SyntaxEditor.Document;
            }
        }

        private void Add_Clicked(object sender, EventArgs e)
        {
            // The tree is not touched here; a new entry appears only when OnScriptListAdd is
            // called.
            mApplication.Core.ScriptEngine.AddNewScript(ScriptType.Global);
        }

        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            // Registering this control as the host's script editor lets the script callbacks below
            // reach it.
            mApplication.Core.ZSController.HostApplication.ScriptEditor = this;
        }

        private void ButtonPlay_Click(object sender, EventArgs e)
        {
            // Runs whichever script was last loaded through OnCurrentEditScriptChanged.
            mApplication.Core.ScriptEngine.RunScript(mCurrentScript);
        }

        public void OnFocus() { }

        public void OnUnfocus() { }

        public void OnScriptListAdd(ScriptType type, Script script)
        {
            TreeViewItem newItem = new TreeViewItem();
            newItem.Header = script.MetaData.Name;
            newItem.Tag = script;
            
            // OnClicked is handed over as this item's click handler.
            AllScripts.Add(newItem, OnClicked);
            mScripts.Add(script, newItem);
        }

        private void OnClicked(TreeViewItem item)
        {
            Script linkedScript = (Script)item.Tag;

            // The editor is not loaded here; that waits for the OnCurrentEditScriptChanged call.
            mApplication.Core.ScriptEngine.CurrentEditableScript = linkedScript;
        }

        public void OnScriptListRemove(ScriptType type, Script script)
        {
            // The indexer throws KeyNotFoundException for a script that was never added through
            // OnScriptListAdd.
            TreeViewItem item = mScripts[script];
            AllScripts.Remove(item);
        }

        public void OnCurrentEditScriptChanged(Script script)
        {
            // At most one script is in editor mode: the previous one is switched off before the
            // new one is switched on.
            if (mCurrentScript != null)
            {
                mCurrentScript.EditorMode = false;
            }

            mCurrentScript = script;
            mCurrentScript.EditorMode = true;
            SyntaxEditor.Document = script.ScriptDocument;
        }

        public void OnOutputAdded(string line)
        {
            // The line is appended as given, with no separator added, so any newline must come
            // with it.
            Output.Document += line;
        }

        public void OnStatusChanged(ScriptState state)
        {
        }
    }
}
