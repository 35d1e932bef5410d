using System.Collections.Generic;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    /// <summary>
    /// One end of a connection between modules: an input or an output of a module, with the kind
    /// of data it carries. A port of type AudioOrWaveform takes the type of what it is connected
    /// to (its switched type) until it is connected to nothing fixed again.
    /// </summary>
    public abstract class ModuleIO
    {
        /// <summary>
        /// Value a MIDI port's buffer holds at the frame of a note-off; a note-on holds 1.
        /// </summary>
        public const double NOTE_OFF = 0.9;

        bool mDisabledCallbacks;

        public event ModuleConnectedChangedHandler OnConnected;
        public event ModuleConnectedChangedHandler OnDisconnected;

        protected ModuleIO(string shortName, string name, IOType type, BaseModule module)
        {
            ShortName = shortName;
            Name = name;
            Type = type;
            Module = module;
            SwitchedType = BaseModule.NO_TYPE;
        }

        public string ShortName { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// The type the port was made with.
        /// </summary>
        public IOType Type { get; private set; }

        /// <summary>
        /// The type a switchable port is set to, NO_TYPE while it never was.
        /// </summary>
        public IOType SwitchedType { get; set; }

        /// <summary>
        /// The type the port carries now: its switched type when it is switchable and switched,
        /// else the type it was made with.
        /// </summary>
        public IOType ActualType
        {
            get { return Type == IOType.AudioOrWaveform && SwitchedType != BaseModule.NO_TYPE ? SwitchedType : Type; }
        }

        public BaseModule Module { get; private set; }

        public int ID { get; set; }

        /// <summary>
        /// A port only used inside its group, not shown on the group's outside.
        /// </summary>
        public bool InternallyVisible { get; set; }

        public abstract bool IsConnected { get; }

        public abstract bool IsCircularConnected { get; }

        /// <summary>
        /// How strongly the port's signal is shown, 0 to 1.
        /// </summary>
        public virtual double VisualForce
        {
            get { return 0; }
        }

        /// <summary>
        /// True when a port of the type may be connected with this one, perhaps after switching
        /// a switchable side. MIDI connects with MIDI only.
        /// </summary>
        public bool MatchType(IOType type)
        {
            IOType actual = ActualType;
            if (actual == type)
                return true;
            if (actual == IOType.Midi || type == IOType.Midi)
                return false;
            return Type == IOType.AudioOrWaveform || type == IOType.AudioOrWaveform;
        }

        public bool IsDirectMatchType(IOType type)
        {
            return ActualType == type;
        }

        /// <summary>
        /// True when this output and the input can be connected: their types are the same, or the
        /// switchable side (both, when both are) can switch to the type of the other.
        /// </summary>
        public bool PossibleToConnect(ModuleInput input)
        {
            if (!MatchType(input.ActualType))
                return false;
            if (IsDirectMatchType(input.ActualType))
                return true;

            bool thisSwitchable = Type == IOType.AudioOrWaveform;
            bool inputSwitchable = input.Type == IOType.AudioOrWaveform;
            if (thisSwitchable && inputSwitchable)
            {
                IOType newType = ActualType == IOType.AudioOrWaveform ? input.ActualType : ActualType;
                return Module.CanSwitchType(newType) && input.Module.CanSwitchType(newType);
            }
            if (thisSwitchable)
                return Module.CanSwitchType(input.ActualType);
            return input.Module.CanSwitchType(ActualType);
        }

        /// <summary>
        /// Sets the switched type of a switchable port; a port of fixed type keeps its type.
        /// </summary>
        internal virtual void ResetupSwitchable(IOType type)
        {
            if (Type == IOType.AudioOrWaveform)
            {
                SwitchedType = type;
            }
        }

        protected void SetDisabledCallbacks(bool disabled)
        {
            mDisabledCallbacks = disabled;
        }

        protected void RaiseOnConnected(ModuleOutput output, ModuleInput input)
        {
            if (!mDisabledCallbacks && OnConnected != null)
                OnConnected(output, input);
        }

        protected void RaiseOnDisconnected(ModuleOutput output, ModuleInput input)
        {
            if (!mDisabledCallbacks && OnDisconnected != null)
                OnDisconnected(output, input);
        }

        /// <summary>
        /// True when find is reached by following the connections from the outputs of from.
        /// </summary>
        protected static bool FindModuleViaOutputs(BaseModule from, BaseModule find)
        {
            return FindModuleViaOutputs(from, find, new HashSet<BaseModule>());
        }

        static bool FindModuleViaOutputs(BaseModule from, BaseModule find, HashSet<BaseModule> visited)
        {
            if (!visited.Add(from))
                return false;

            foreach (ModuleOutput output in from.Outputs)
            {
                foreach (ModuleInput input in output.ConnectedInputs)
                {
                    if (input.Module == find || FindModuleViaOutputs(input.Module, find, visited))
                        return true;
                }
            }
            return false;
        }

        public override string ToString()
        {
            return Module == null ? Name : Module.ToString();
        }
    }
}
