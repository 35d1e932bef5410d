/*
 * Provides the script editing page. It has an AvalonEdit editor built in code with C#
 * highlighting, search and completion, a script list with a context menu, run, stop, build and
 * save buttons, invoke panels, an output box and a status light. Each edit flows from the editor's
 * TextChanged straight into the current script's ScriptDocument. Picking a script in the list only
 * asks ScriptEngine to change its current editable script; the editor switches over in
 * OnCurrentEditScriptChanged. After Initialize registers this object with the controller's host
 * application, list changes, output lines and state changes arrive through the IScriptEditor
 * callbacks.
 */
using ICSharpCode.AvalonEdit.Search;
using ICSharpCode.CodeCompletion;
using ICSharpCode.CodeCompletion.Sample;
using SharpDepend.WPF.Controls.Windows;
using System;
using System.Collections.Generic;
using System.Windows;
using ValraVo;
using ValraVo.ApplicationInterface;
using OblaTo.Controls.Sub;
using ValraVo.Scripts;
using ValraVo.Resources;
using System.Windows.Controls;
using System.Windows.Input;
using RaltaTo.Core.Utils;

namespace PrireNex_3_WindowsDesktop.Controls
{
    public partial class ZScriptEditor : IScriptEditor
    {
        /// <summary>
        /// Image for page.
        /// </summary>
        public string Image {
            get {
                return "Images/Icons/menu_scripts.png";
            }
        }

        public CodeTextEditor SyntaxEditor {
            get {
                return mEditor;
            }
        }

        private IValraVoApplication mApplication;

        private CodeTextEditor mEditor;
        private Script mCurrentScript;

        /// <summary>
        /// Maps each invoke of the current script to its panel, so RemoveScriptInvoke can find the
        /// panel to take off ScriptInvokesPlaceHolder.
        /// </summary>
        private Dictionary<ScriptInvoke, ScriptInvokePanel> mScriptInvokes;

        private ContextMenu mAlbumContextMenu;

        public ZScriptEditor()
        {
            InitializeComponent();
            Name = "ScriptEditor";
            Loaded += ZScriptEditor_Loaded;

            mScriptInvokes = new Dictionary<ScriptInvoke, ScriptInvokePanel>();

            // The editor is created here rather than in XAML and hosted in the HEJ panel, with a
            // near-black background and light grey text.
            mEditor = new CodeTextEditor();
            mEditor.Background = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(14, 14, 14));
            mEditor.Foreground = new System.Windows.Media.SolidColorBrush(System.Windows.Media.Color.FromRgb(211, 211, 211));
            mEditor.FontFamily = new System.Windows.Media.FontFamily("Consolas");
            mEditor.FontSize = 12;

            mEditor.SyntaxHighlighting = ICSharpCode.AvalonEdit.Highlighting.HighlightingManager.Instance.GetDefinition("C#");
            mEditor.ShowLineNumbers = true;

            

            HEJ.Children.Add(mEditor);

            // Adds AvalonEdit's search handling as a nested input handler of the text area, so the
            // search key bindings work in this editor.
            mEditor.TextArea.DefaultInputHandler.NestedInputHandlers.Add(new SearchInputHandler(mEditor.TextArea));
            // Every edit is copied into the current script, so while a script is open its document
            // mirrors the editor text.
            SyntaxEditor.TextChanged += SyntaxEditor_TextChanged;

            // Subscribed in the constructor, so AddInvokeButton_Click always finds at least one
            // handler when it raises the event.
            OnInvokeButtonAdded += ZContent_OnInvokeButtonAdded;

            // One shared menu serves the script list. Each item reads the script from the menu's
            // Tag, which subitem_ContextMenuOpening fills just before the menu shows.
            mAlbumContextMenu = new ContextMenu();

            MenuItem editAlbum = new MenuItem();
            editAlbum.Header = "Properties";
            editAlbum.Click += (sender, arg) =>
            {
                Script script = GetItem<Script>(sender);
                if (script != null)
                {
                    mApplication.Core.ScriptEngine.ShowScriptProperties(script);
                }
            };
            mAlbumContextMenu.Items.Add(editAlbum);

            MenuItem openFolder = new MenuItem();
            openFolder.Header = "Open folder in file explorer";
            openFolder.Click += (sender, arg) =>
            {
                Script script = GetItem<Script>(sender);
                if (script != null)
                {
                    // Starts a process on the path that StringUtils derives from the script's file
                    // path, letting the shell open it.
                    System.Diagnostics.Process.Start(StringUtils.GetPathFromFullPath(script.FilePath));
                }
            }; 
            mAlbumContextMenu.Items.Add(openFolder);

            MenuItem openFile = new MenuItem();
            openFile.Header = "Open file external";
            openFile.Click += (sender, arg) =>
            {
                Script script = GetItem<Script>(sender);
                if (script != null)
                {
                    System.Diagnostics.Process.Start(script.FilePath);
                }
            };
            mAlbumContextMenu.Items.Add(openFile);

            ListScripts.ContextMenu = mAlbumContextMenu;
            ListScripts.ContextMenuOpening += subitem_ContextMenuOpening;
        }

        private void ZScriptEditor_Loaded(object sender, RoutedEventArgs e)
        {
            // Completion is set up on Loaded rather than in the constructor, and takes its type
            // information from three assemblies named by file name.
            CSharpCompletion completion = new CSharpCompletion(new ScriptProvider());
            completion.AddAssembly("SoundEngine3.dll");
            completion.AddAssembly("ValraVo.dll");
            completion.AddAssembly("SharpDepend.dll");

            mEditor.Completion = completion;
        }

        /// <summary>
        /// Works only for menu items prepared in subitem_ContextMenuOpening; a null Tag (nothing
        /// selected) gives null, and a Tag that is not a T makes the cast fail.
        /// </summary>
        private static T GetItem<T>(object sender)
        {
            return (T)((MenuItem)sender).ContextMenu.Tag;
        }
        private void subitem_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            // Stores the list's current selection in the menu's Tag and points each item's own
            // ContextMenu property at the shared menu. GetItem then reaches the Tag through that
            // property on the clicked item. With no selection the Tag is null and the handlers do
            // nothing.
            var contextMenuOwner = ((System.Windows.Controls.ListBox)sender);
            contextMenuOwner.ContextMenu.Tag = contextMenuOwner.SelectedItem;
            foreach (var item in contextMenuOwner.ContextMenu.Items)
                (item as MenuItem).ContextMenu = contextMenuOwner.ContextMenu;
        }


        public void Initialize(IValraVoApplication application)
        {
            mApplication = application;
            mApplication.Core.ZSController.HostApplication.ScriptEditor = this;
        }
        public void OnFocus()
        {
        }
        public void OnUnfocus()
        {
        }

        private void ButtonPlay_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ScriptEngine.RunScript(mCurrentScript);
        }
        private void ButtonPause_Click(object sender, RoutedEventArgs e)
        {
        }
        private void ButtonStop_Click(object sender, RoutedEventArgs e)
        {
            if (mCurrentScript != null)
            {
                mCurrentScript.Stop(false);
            }
        }
        private void ButtonBuild_Click(object sender, RoutedEventArgs e)
        {
            if (mCurrentScript != null)
            {
                mCurrentScript.Build();
            }
        }

        private void New_AlbumeFormat_Script_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ScriptEngine.AddNewScript(ScriptType.Format);
        }

        private void New_Dsp_Script_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ScriptEngine.AddNewScript(ScriptType.Dsp);
        }

        private void New_Global_Script_Click(object sender, RoutedEventArgs e)
        {
            mApplication.Core.ScriptEngine.AddNewScript(ScriptType.Global);
        }

        private void Open_Click(object sender, RoutedEventArgs e)
        {

        }
        private void Save_Click(object sender, RoutedEventArgs e)
        {
            if (mCurrentScript != null)
            {
                mApplication.Core.ScriptEngine.SaveScript(mCurrentScript);
            }
        }
        private void SaveAs_Click(object sender, RoutedEventArgs e)
        {

        }

        private void AddInvokeButton_Click(object sender, RoutedEventArgs e)
        {
            OnInvokeButtonAdded();
        }

        public event Action OnInvokeButtonAdded;
        /// <summary>
        /// Does nothing when no script is open. Otherwise the script creates the invoke, and a
        /// panel for it is added to both the view and mScriptInvokes.
        /// </summary>
        private void ZContent_OnInvokeButtonAdded()
        {
            if (mCurrentScript == null)
            {
                return;
            }

            ScriptInvoke invoke = mCurrentScript.CreateScriptInvoke();

            ScriptInvokePanel panel = new ScriptInvokePanel(this, invoke);

            ScriptInvokesPlaceHolder.Children.Add(panel);
            mScriptInvokes.Add(invoke, panel);

            
        }
        private void RemoveScriptInvoke(ScriptInvoke invoke)
        {
            var panel = mScriptInvokes[invoke];
            ScriptInvokesPlaceHolder.Children.Remove(panel);
            mScriptInvokes.Remove(invoke);
        }

        private void SyntaxEditor_TextChanged(object sender, EventArgs e)
        {
            if (mCurrentScript != null)
            {
                mCurrentScript.ScriptDocument = SyntaxEditor.Text;
            }
        }

        /// <summary>
        /// All three known types go into the same list, and any other type is ignored;
        /// OnScriptListRemove mirrors this.
        /// </summary>
        public void OnScriptListAdd(ScriptType type, Script script)
        {
            switch (type)
            {
                case ScriptType.Global:
                    ListScripts.Items.Add(script);
                    break;
                case ScriptType.Format:
                    ListScripts.Items.Add(script);
                    break;
                case ScriptType.Dsp:
                    ListScripts.Items.Add(script);
                    break;
                default:
                    break;
            }
        }
        public void OnScriptListRemove(ScriptType type, Script script)
        {
            switch (type)
            {
                case ScriptType.Global:
                    ListScripts.Items.Remove(script);
                    break;
                case ScriptType.Format:
                    ListScripts.Items.Remove(script);
                    break;
                case ScriptType.Dsp:
                    ListScripts.Items.Remove(script);
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Only asks the engine to change its current script; mCurrentScript itself changes only in
        /// OnCurrentEditScriptChanged.
        /// </summary>
        private void SelectedScript(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            Script selectedScript = (Script)((System.Windows.Controls.ListBox)sender).SelectedItem;

            if (selectedScript != null)
            {
                mApplication.Core.ScriptEngine.CurrentEditableScript = selectedScript;
            }
        }
        public void OnCurrentEditScriptChanged(Script script)
        {
            // The previous script leaves editor mode and loses all its invokes, both inside the
            // script and among this page's panels.
            if (mCurrentScript != null)
            {
                mCurrentScript.EditorMode = false;
                // Walks backwards so that, if the script's RemoveScriptInvoke shrinks this same
                // list, the remaining lower indices stay valid.
                for (int i = mCurrentScript.ScriptInvokes.Count - 1; i >= 0; i--)
                {
                    var scriptInvoke = mCurrentScript.ScriptInvokes[i];
                    mCurrentScript.RemoveScriptInvoke(scriptInvoke);
                    RemoveScriptInvoke(scriptInvoke);
                }
            }


            // mCurrentScript changes before the file is opened, so any TextChanged raised while
            // loading writes into the new script, not the old one. A null script throws
            // NullReferenceException when EditorMode is set.
            mCurrentScript = script;
            mCurrentScript.EditorMode = true;
            

            SyntaxEditor.OpenFile(mApplication.GetNativeDocumentPath(script.FilePath));
        }

        public void OnOutputAdded(string line)
        {
            // Each call adds exactly one line and scrolls, so the newest output stays visible.
            Output.AppendText(line + Environment.NewLine);
            Output.ScrollToEnd();
        }

        /// <summary>
        /// Only not running, running success and failure get their own colour; every other state,
        /// including unknown ones, shows yellow.
        /// </summary>
        public void OnStatusChanged(ScriptState state)
        {
            switch (state)
            {
                case ScriptState.None:
                    Status.Fill = System.Windows.Media.Brushes.LightGray;
                    break;
                case ScriptState.Running:
                    Status.Fill = System.Windows.Media.Brushes.Yellow;
                    break;
                case ScriptState.Terminated:
                    Status.Fill = System.Windows.Media.Brushes.Green;
                    break;
                case ScriptState.Error:
                    Status.Fill = System.Windows.Media.Brushes.Red;
                    break;
                default:
                    Status.Fill = System.Windows.Media.Brushes.Yellow;
                    break;
            }

            // The label shows the state's ToString text, which tells apart states that the default
            // branch paints the same yellow as Running.
            StatusTest.Text = state.ToString();
        }
    }
}
