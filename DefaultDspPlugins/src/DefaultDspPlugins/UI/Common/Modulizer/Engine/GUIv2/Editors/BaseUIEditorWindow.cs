/*
 * Base panel for single tool windows. Its constructor first calls OnComponentInitialize so the
 * subclass can build its content, then adds a red "X" close button that hides the window. The
 * close button is sized and placed in percent of the window: 10 × 10 at X 90, Y 0, the top-right
 * corner. Show and Hide only toggle Visible.
 */
using SharpDepend.Datatypes;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.GUI;
using ValraVo.Touch.Events;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Editors
{
    /// <summary>
    /// This class is the base for single tool windows
    /// </summary>
    internal abstract class BaseUIEditorWindow : Panel
    {
        /// <summary>
        /// Runs from the base constructor before any derived constructor body. Fields that a
        /// subclass sets in its own constructor are still unassigned when this runs.
        /// </summary>
        protected abstract void OnComponentInitialize();

        public BaseUIEditorWindow(BasicGuiManager engineCore) : base(engineCore)
        {
            OnComponentInitialize();

            Close = new Button(engineCore, true);
            Close.DimensionInProcent = true;
            Close.Width = 10;
            Close.Height = 10;
            Close.X = 90;
            Close.Y = 0;
            Close.setText("X");
            Close.SetButtonColor(Color.Red);
            Close.OnClicked += new EventOnClick(Close_OnClicked);
            
            AddPart(Close);
        }

        void Close_OnClicked(object sender, double x, double y, int id)
        {
            Hide();
        }

        public void Show()
        {
            Visible = true;
        }

        public void Hide()
        {
            Visible = false;
        }

        Button Close;
    }
}
