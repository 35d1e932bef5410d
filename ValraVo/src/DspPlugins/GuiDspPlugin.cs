using System;
using System.Collections.Generic;
using SharpDepend;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspHost;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.GUI;

namespace ValraVo.DspPlugins
{
    /// <summary>
    /// An editor of a built-in DSP drawn with the program's own GUI engine. The host window hands
    /// its display over with EditorOpen: the editor's GUI is built on it the first time, then
    /// drawn on each GUI update and given the display's touches until EditorOpen(null).
    /// </summary>
    public abstract class GuiDspPlugin : UndoRedoDspPluginInstance
    {
        IGuiDspPluginHostWindow mHost;
        IGraphicsDisplay mDisplay;
        int mWidth;
        int mHeight;
        List<Binding> mBindings = new List<Binding>();

        class Binding
        {
            public ParameterProperties Parameter;
            public IMinMaxValueControl Control;
            public EventOnValueChanged ControlChanged;
            public Action<ParameterProperties> ParameterChanged;
        }

        /// <summary>
        /// The GUI of the editor; null until it is first opened.
        /// </summary>
        public BasicGuiManager Gui { get; private set; }

        /// <summary>
        /// The display the editor is shown on; null while it is hidden.
        /// </summary>
        protected IGraphicsDisplay GraphicsHost
        {
            get { return mDisplay; }
        }

        /// <summary>
        /// Shows the editor in the host window's display, or hides it when host is null.
        /// </summary>
        public void EditorOpen(IGuiDspPluginHostWindow host)
        {
            if (host == mHost)
                return;

            if (mHost != null)
            {
                Detach();
                mHost = null;
                OnHide();
            }

            if (host != null)
            {
                mHost = host;
                if (Gui == null || Gui.Display != host.GraphicsDisplay)
                {
                    Gui = new BasicGuiManager(host.GraphicsDisplay);
                    mWidth = mHeight = 0;
                    InitializeGuiComponents(Gui.MainPanel);
                }
                Attach(host.GraphicsDisplay);
                OnShown();
            }
        }

        /// <summary>
        /// True while drawing the first frame at a new display size.
        /// </summary>
        protected bool SizeHasChanged { get; private set; }

        /// <summary>
        /// The part of the display's width, in pixels: GetX(0.5) is half the width.
        /// </summary>
        protected double GetX(double part)
        {
            return part * Gui.Display.GraphicsDevice.RenderWidth;
        }

        protected double GetY(double part)
        {
            return part * Gui.Display.GraphicsDevice.RenderHeight;
        }

        /// <summary>
        /// Keeps the control and the parameter in step both ways; the control keeps its own range.
        /// </summary>
        protected void BindParameter(ParameterProperties parameter, IMinMaxValueControl control)
        {
            BindParameter(parameter, control, false);
        }

        /// <summary>
        /// Keeps the control and the parameter in step both ways, the control taking the
        /// parameter's range when useParameterRange is set. A dial reports its changes as the
        /// user's, for undo.
        /// </summary>
        protected void BindParameter(ParameterProperties parameter, IMinMaxValueControl control, bool useParameterRange)
        {
            if (useParameterRange)
            {
                control.MinValue = parameter.MinValue;
                control.MaxValue = parameter.MaxValue;
            }

            Binding binding = new Binding { Control = control, Parameter = parameter };
            ParameterDialButton parameterDial = control as ParameterDialButton;
            if (parameterDial != null)
            {
                parameterDial.SetParameter(parameter, this);
            }
            else
            {
                DialButton dial = control as DialButton;
                if (dial != null)
                {
                    dial.SetParameter(parameter, this);
                }
                control.Value = parameter.RawValue;
                binding.ControlChanged = (sender, value) =>
                {
                    if (parameter.RawValue != value)
                        parameter.RawValue = value;
                };
                binding.ParameterChanged = changed =>
                {
                    if (control.Value != changed.RawValue)
                        control.Value = changed.RawValue;
                };
                control.OnValueChanged += binding.ControlChanged;
                parameter.OnValueChanged += binding.ParameterChanged;
            }
            mBindings.Add(binding);
        }

        /// <summary>
        /// The controls bound to the parameter.
        /// </summary>
        protected IEnumerable<IMinMaxValueControl> GetBindedParameters(ParameterProperties parameter)
        {
            foreach (Binding binding in mBindings.ToArray())
            {
                if (binding.Parameter == parameter)
                    yield return binding.Control;
            }
        }

        protected void UnbindParameter(ParameterProperties parameter)
        {
            for (int i = mBindings.Count - 1; i >= 0; i--)
            {
                Binding binding = mBindings[i];
                if (binding.Parameter != parameter)
                    continue;

                ParameterDialButton parameterDial = binding.Control as ParameterDialButton;
                if (parameterDial != null)
                {
                    parameterDial.SetParameter(null, null);
                }
                else
                {
                    binding.Control.OnValueChanged -= binding.ControlChanged;
                    parameter.OnValueChanged -= binding.ParameterChanged;
                }
                mBindings.RemoveAt(i);
            }
        }

        /// <summary>
        /// Fills the panel with a dial for each parameter of the DSP, in rows, each bound to its
        /// parameter; the panel's earlier content goes unless append is set.
        /// </summary>
        protected void BuildParameters(Panel panel, bool append)
        {
            if (!append)
            {
                foreach (BaseObject component in new List<BaseObject>(panel.GetComponents()))
                {
                    component.Remove();
                }
            }

            const int perRow = 6;
            int index = 0;
            foreach (ParameterProperties parameter in BaseDsp.Parameters)
            {
                ParameterDialButton dial = new ParameterDialButton(Gui);
                dial.DimensionInProcent = true;
                dial.Width = 100.0 / perRow;
                dial.Height = 100.0 / perRow;
                dial.X = (index % perRow) * dial.Width;
                dial.Y = (index / perRow) * dial.Height;
                panel.AddComponent(dial);
                BindParameter(parameter, dial, true);
                index++;
            }
        }

        /// <summary>
        /// Builds the editor's components into the main panel of its GUI.
        /// </summary>
        protected virtual void InitializeGuiComponents(Panel gui)
        {
        }

        protected virtual void OnShown()
        {
        }

        protected virtual void OnHide()
        {
        }

        /// <summary>
        /// Called before drawing when the display's size is new.
        /// </summary>
        protected virtual void OnSizeChanged(int width, int height)
        {
        }

        /// <summary>
        /// Draws the editor; the base draws the GUI's components.
        /// </summary>
        protected virtual void OnRender(IGraphicsDevice canvas)
        {
            Gui.Draw(canvas);
        }

        void Attach(IGraphicsDisplay display)
        {
            mDisplay = display;
            display.PointDown += Display_PointDown;
            display.PointMove += Display_PointMove;
            display.PointUp += Display_PointUp;
            display.PointWheel += Display_PointWheel;
            if (display.GraphicsDevice.ManualRendering)
                display.GraphicsDevice.OnManualRender += Render;
            else
                Application.Application.Core.OnGUIUpdate += Render;
        }

        void Detach()
        {
            IGraphicsDisplay display = mDisplay;
            display.PointDown -= Display_PointDown;
            display.PointMove -= Display_PointMove;
            display.PointUp -= Display_PointUp;
            display.PointWheel -= Display_PointWheel;
            if (display.GraphicsDevice.ManualRendering)
                display.GraphicsDevice.OnManualRender -= Render;
            else
                Application.Application.Core.OnGUIUpdate -= Render;
            mDisplay = null;
        }

        void Render()
        {
            IGraphicsDisplay display = mDisplay;
            if (display == null || display.GraphicsDevice == null || !display.GraphicsDevice.Enable)
                return;

            lock (display.Locker)
            {
                if (!display.Ready)
                    return;

                IGraphicsDevice device = display.GraphicsDevice;
                if (device.RenderWidth != mWidth || device.RenderHeight != mHeight)
                {
                    mWidth = device.RenderWidth;
                    mHeight = device.RenderHeight;
                    SizeHasChanged = true;
                    OnSizeChanged(mWidth, mHeight);
                }

                device.BeginRender();
                OnRender(device);
                device.EndRender();
                SizeHasChanged = false;
            }
        }

        bool Display_PointDown(ref TouchLocation location, int id, int touchCount)
        {
            return Gui.OnMouseDown(ref location, id, touchCount);
        }

        void Display_PointMove(ref TouchLocation location, int id, int touchCount)
        {
            Gui.OnMouseMove(ref location, id, touchCount);
        }

        void Display_PointUp(ref TouchLocation location, int id, int touchCount)
        {
            Gui.OnMouseUp(ref location, id, touchCount);
        }

        void Display_PointWheel(ref TouchLocation location)
        {
            Gui.OnMouseWheel(ref location);
        }
    }
}
