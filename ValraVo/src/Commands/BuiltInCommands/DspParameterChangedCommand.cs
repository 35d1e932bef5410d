/*
 * Records one DSP parameter edit as an undoable command. The constructor takes the value from
 * before the edit, and ChangedFinished takes the value after it. Execute and UnExecute write one
 * value or the other back and send it over the network. ChangedFinished has to run before the
 * first Execute, because otherwise mNewValue stays at its default of 0.
 */
using System.Linq;
using SoundEngine3.DspPlugins.Meta;
using RaltaTo.Core.Album;
using SoundEngine3.SequenceContent;
using SoundEngine3.DspPlugins;

namespace ValraVo.Commands.BuiltInCommands
{
    class DspParameterChangedCommand : BaseCommand
    {
        private IValraVoApplication mApplication;

        private ParameterProperties mParameter;
        private double mOldValue;
        private double mNewValue;

        public ParameterProperties Parameter { get { return mParameter; } private set { mParameter = value; } }

        public DspParameterChangedCommand(IValraVoApplication application, ParameterProperties parameter)
        {
            mApplication = application;
            Parameter = parameter;

            // PreviousRawValue is read here because the parameter already holds the edited value
            // by the time this command is built.
            mOldValue = parameter.PreviousRawValue;
        }

        public void ChangedFinished()
        {
            mNewValue = Parameter.RawValue;
        }

        public override object[] ReferenceObjects
        {
            get { return RefereceObject(Parameter, Parameter.Owner); }
        }

        protected override void Execute()
        {
            Parameter.RawValue = mNewValue;
            // Execute and UnExecute swap RawValue and PreviousRawValue, so the parameter always
            // knows the value on the other side of the edit.
            Parameter.PreviousRawValue = mOldValue;

            this.mApplication.Core.Network.UpdateDspParameter(Parameter, mNewValue);
        }

        protected override void UnExecute()
        {
            Parameter.RawValue = mOldValue;
            Parameter.PreviousRawValue = mNewValue;

            this.mApplication.Core.Network.UpdateDspParameter(Parameter, mOldValue);
        }


        public override string ToString()
        {
            return Parameter.Label + " parameter changed from " + mOldValue + " to " + mNewValue;
        }

    }
}
