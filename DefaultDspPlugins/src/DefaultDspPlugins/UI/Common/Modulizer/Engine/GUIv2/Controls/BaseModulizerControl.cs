/*
 * Binds a panel control to one DSP parameter and keeps the two in step in both directions. Setting
 * Value, MinValue or MaxValue runs UpdatePosition, which asks the subclass to redraw through
 * OnValueUpdated and writes Value back to the parameter when it differs. The parameter's own
 * change event pulls its raw value back into Value. The "DspParameter" editor property stores an
 * index into the module's visible properties. If no module is known yet, that index is held in
 * mReadyParameterIndex until SetParameter supplies one. The protected mouse helpers tell the
 * undo/redo plugin instance when the user is changing the value.
 */
using System;
using SharpDepend.Datatypes;
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspHost;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Container;
using ValraVo.Graphics;
using ValraVo.Graphics.Components;
using ValraVo.Graphics.Components.Interfaces;
using ValraVo.Graphics.EntityProperties;
using ValraVo.Graphics.GUI;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUIv2.Controls
{
    public abstract class BaseModulizerControl : Panel, IDspControl, IMinMaxValueControl
    {
        /// <summary>
        /// Gets or sets the index of the properties shown within a module's ui browser.
        /// </summary>
        public const string PropertyDspParameter = "DspParameter";

        /// <summary>
        /// Called after any change to Value, MinValue or MaxValue, unless events are disabled, so
        /// the subclass can rebuild its display from the current range and value.
        /// </summary>
        protected abstract void OnValueUpdated();


        /// <summary>
        /// Receives mouse-down/up notifications and the ChangedByUser flag; may be null, in which
        /// case the mouse helpers do nothing.
        /// </summary>
        private UndoRedoDspPluginInstance mControlledBy;
        private ParameterProperties mParameter;
        /// <summary>
        /// Module whose visible property list the DspParameter index refers to; null until
        /// SetParameter finds one.
        /// </summary>
        private BaseModule mModule;

        protected BaseModulizerControl(BasicGuiManager engineCore) : base(engineCore)
        {
        }

        private double mValue;
        private double mMaxValue;
        private double mMinValue;
        /// <summary>
        /// While true, UpdatePosition returns at once, so UpdateParameter can set min, max and
        /// value without redrawing or writing back in between.
        /// </summary>
        private bool mDisableEvents;

        public ParameterProperties CurrentParameter
        {
            get { return mParameter; }
        }

        public double Value
        {
            get { return mValue; }
            set
            {
                // The equality check stops the loop between this setter, UpdatePosition writing
                // the parameter, and the parameter's change event setting Value again.
                if (mValue == value)
                    return;

                mValue = value;

                // The event is raised even while mDisableEvents is set; only the redraw and
                // write-back are suppressed.
                if (OnValueChanged != null)
                    OnValueChanged(this, value);

                UpdatePosition();
            }
        }

        public double MaxValue
        {
            get { return mMaxValue; }
            set
            {
                if (mMaxValue == value)
                    return;

                mMaxValue = value;
                UpdatePosition();
            }
        }

        public double MinValue
        {
            get { return mMinValue; }
            set
            {
                if (mMinValue == value)
                    return;

                mMinValue = value;
                UpdatePosition();
            }
        }

        /// <summary>
        /// Copies range and value from the parameter in one batch, then redraws once with the
        /// consistent state.
        /// </summary>
        internal void UpdateParameter()
        {
            mDisableEvents = true;
            MinValue = mParameter.MinValue;
            MaxValue = mParameter.MaxValue;
            Value = mParameter.RawValue;
            mDisableEvents = false;
            UpdatePosition();
        }

        private void UpdatePosition()
        {
            if (mDisableEvents)
                return;

            OnValueUpdated();
            ParameterProperties parameter = mParameter;
            // Writing only on difference avoids re-raising the parameter's change event when the
            // value came from that event.
            if (parameter != null && parameter.RawValue != Value)
            {
                parameter.RawValue = Value;
            }
        }

        /// <summary>
        /// Marks the start of a user gesture: the undo instance gets MouseDown before ChangedByUser
        /// is set.
        /// </summary>
        protected void MouseBeginDown()
        {
            if (mControlledBy != null)
            {
                mControlledBy.MouseDown();
                mControlledBy.ChangedByUser = true;
            }
        }

        protected void MouseEndDown()
        {
            if (mControlledBy != null)
            {
                mControlledBy.ChangedByUser = false;
            }
        }

        protected void MouseBeginMove()
        {
            if (mControlledBy != null)
            {
                mControlledBy.ChangedByUser = true;
            }
        }

        protected void MouseEndMove()
        {
            if (mControlledBy != null)
            {
                mControlledBy.ChangedByUser = false;
            }
        }

        protected void MouseUp()
        {
            if (mControlledBy != null)
                mControlledBy.MouseUp();
        }

        public event EventOnValueChanged OnValueChanged;

        /// <summary>
        /// customModule overrides the module taken from a ModuleParameter. A parked index is
        /// resolved through BaseObject_Set_DspParameter, which calls back into this method with the
        /// module set. OnParameterChanged therefore runs once for the inner call and once for the
        /// outer call.
        /// </summary>
        public void SetParameter(ParameterProperties parameter, UndoRedoDspPluginInstance controlledBy,
            BaseModule customModule)
        {
            if (mParameter != null)
            {
                // Unsubscribing from the previous parameter stops it from driving this control
                // after the switch.
                mParameter.OnValueChanged -= MParameter_OnValueChanged;
                mModule = null;
            }
            mParameter = parameter;
            mControlledBy = controlledBy;

            if (parameter != null)
            {
                if (customModule == null)
                {
                    if (parameter is ModuleParameter)
                    {
                        ModuleParameter modParameter = parameter as ModuleParameter;
                        mModule = modParameter.Module;
                    }
                }
                else
                {
                    mModule = customModule;
                }

                if (mReadyParameterIndex > -1)
                {
                    int index = mReadyParameterIndex;
                    // The index is cleared before the recursive call, so that call takes the else
                    // branch and subscribes to the parameter.
                    mReadyParameterIndex = -1;
                    BaseObject_Set_DspParameter(this, index);
                }
                else
                {
                    DialButton_OnDialValueChanged(null, mParameter.RawValue);
                    UpdateParameter();
                    mParameter.OnValueChanged += MParameter_OnValueChanged;
                }
            }

            OnParameterChanged();
        }


        protected virtual void OnParameterChanged()
        {
        }

        /// <summary>
        /// Pushes an outside change of the parameter into the control; Value's setter redraws the
        /// control.
        /// </summary>
        private void MParameter_OnValueChanged(ParameterProperties obj)
        {
            if (Value != obj.RawValue)
            {
                Value = obj.RawValue;
                DialButton_OnDialValueChanged(null, obj.RawValue);
            }
        }

        private void DialButton_OnDialValueChanged(object sender, double value)
        {
            if (mParameter.RawValue != value)
            {
                mParameter.RawValue = value;
            }

            // Truncates toward zero at two decimals, e.g. 3.14159 gives 314 / 100 = 3.14.
            string valueText = ((int) (value*100)/100f).ToString();
        }

        /// <summary>
        /// Hides the listed inherited properties from the property editor and registers
        /// DspParameter as an integer property backed by the static accessors below.
        /// </summary>
        static BaseModulizerControl()
        {
            DefinedProperties.IgnoreProperty(typeof (BaseModulizerControl), "Rotation");
            DefinedProperties.IgnoreProperty(typeof (BaseModulizerControl), "TagName");
            DefinedProperties.IgnoreProperty(typeof (BaseModulizerControl), "Visible");
            DefinedProperties.IgnoreProperty(typeof (BaseModulizerControl), "MaxSize");
            DefinedProperties.IgnoreProperty(typeof (BaseModulizerControl), "MinSize");
            DefinedProperties.IgnoreProperty(typeof (BaseModulizerControl), "Overlay texture");
            DefinedProperties.IgnoreProperty(typeof (BaseModulizerControl), "Overlay texture color");

            DefinedProperties.AddProperty(PropertyDspParameter,
                new EntityInteger<BaseModulizerControl>(BaseObject_Set_DspParameter, BaseObject_Get_DspParameter));
        }

        private static void BaseObject_Set_DspParameter(BaseModulizerControl obj, int value)
        {
            // Without a module the index can't be resolved, so it is parked until SetParameter
            // provides one.
            if (obj.mModule == null)
            {
                obj.mReadyParameterIndex = value;
            }
            else
            {
                // value must be a valid index into the module's visible properties.
                ParameterProperties properties = GroupModule.GetVisibleProperties(obj.mModule)[value];
                obj.SetParameter(properties, obj.mControlledBy, obj.mModule);
            }
        }

        /// <summary>
        /// A parked index wins. Without a module the result is -1. Otherwise it is the current
        /// parameter's position in the visible property list.
        /// </summary>
        private static int BaseObject_Get_DspParameter(BaseModulizerControl obj)
        {
            if (obj.mReadyParameterIndex > -1)
            {
                return obj.mReadyParameterIndex;
            }
            if (obj.mModule == null)
            {
                return -1;
            }
            return GroupModule.GetVisibleProperties(obj.mModule).IndexOf(obj.mParameter);
        }

        private int mReadyParameterIndex = -1;
    }
}
