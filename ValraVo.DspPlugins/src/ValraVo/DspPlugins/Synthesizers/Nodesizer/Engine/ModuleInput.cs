namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
    /// <summary>
    /// Input end of a connection: it reads the buffers of the one output it is connected to.
    /// Setting FromOutput connects and disconnects on both sides.
    /// </summary>
    public class ModuleInput : ModuleIO
    {
        ModuleOutput mFromOutput;

        public ModuleInput(string name, IOType type, BaseModule module)
            : this(name, name, type, module)
        {
        }

        public ModuleInput(string shortName, string name, IOType type, BaseModule module)
            : base(shortName, name, type, module)
        {
        }

        /// <summary>
        /// The output this input reads; null when unconnected. Setting another output first
        /// disconnects from the old one; an output whose type can not be switched to throws.
        /// </summary>
        public ModuleOutput FromOutput
        {
            get { return mFromOutput; }
            set
            {
                if (mFromOutput == value)
                    return;

                ModuleOutput old = mFromOutput;
                if (old != null)
                {
                    mFromOutput = null;
                    if (old.ConnectedInputs.Contains(this))
                        old.RemoveInput(this);
                    RaiseOnDisconnected(old, this);
                }

                if (value != null)
                {
                    // AddInput sets FromOutput again once the output lists this input.
                    if (!value.ConnectedInputs.Contains(this))
                    {
                        value.AddInput(this);
                        return;
                    }
                    mFromOutput = value;
                    RaiseOnConnected(value, this);
                }
            }
        }

        public override bool IsConnected
        {
            get { return mFromOutput != null; }
        }

        /// <summary>
        /// True when the module this input reads from is fed, through any path, by this module.
        /// </summary>
        public override bool IsCircularConnected
        {
            get { return IsConnected && (mFromOutput.Module == Module || FindModuleViaOutputs(Module, mFromOutput.Module)); }
        }

        public override double VisualForce
        {
            get { return mFromOutput == null ? 0 : mFromOutput.VisualForce; }
        }

        public override string ToString()
        {
            return base.ToString() + " - Input: " + Name;
        }
    }
}
