/*
 * Network packet 712 describing a DSP instance: its id, name and type, its parameters as four
 * lists, its MIDI channel counts, and plugin and vendor info. The DummyDsp constructor builds a
 * request that carries only the id, with IsRequest set. SetDsp fills the id, type, name and
 * parameter lists from a live instance.
 */
using DataStreamer;
using DataStreamer.Types;
using SoundEngine3.DspPlugins;
using System.Collections.Generic;
using ValraVo.DspPlugins;
namespace ValraVo.Network.Messages
{
    class RemoteDspInfoMessage : PrireNexMessageBase
    {
        public TypeUInteger32 DspID { get; private set; }

        public TypeBoolean IsRequest { get; private set; }

        public TypeString DspName { get; private set; }

        public TypeEnum<DspType> DspType { get; private set; }

        public TypeList<TypeString> ParameterNames { get; private set; }

        public TypeList<TypeFloat32> ParameterMinValues { get; private set; }

        public TypeList<TypeFloat32> ParameterMaxValues { get; private set; }

        public TypeList<TypeFloat32> ParameterValues { get; private set; }

        public TypeUInteger32 MidiInputChannelCount { get; private set; }

        public TypeUInteger32 MidiOutputChannelCount { get; private set; }

        public TypeUInteger32 PluginTypeVersion { get; private set; }

        public TypeUInteger32 VendorVersion { get; private set; }

        public TypeString VendorString { get; private set; }

        public RemoteDspInfoMessage()
            : base(712)
        {

        }

        /// <summary>
        /// Writes DspID and IsRequest directly, so it relies on the base constructor having already
        /// called InitializePayload; otherwise those properties are still null.
        /// </summary>
        public RemoteDspInfoMessage(DummyDsp remoteDsp) : base(712)
        {
            DspID.Value = (uint)remoteDsp.ID;
            IsRequest.Value = true;
        }

        protected override void InitializePayload(List<IBitStreamer> payload)
        {
            payload.Add(DspID = new TypeUInteger32());
            payload.Add(IsRequest = new TypeBoolean());
            payload.Add(DspName = new TypeString());
            payload.Add(DspType = new TypeEnum<DspType>());
            payload.Add(ParameterNames = new TypeList<TypeString>());
            payload.Add(ParameterMinValues = new TypeList<TypeFloat32>());
            payload.Add(ParameterMaxValues = new TypeList<TypeFloat32>());
            payload.Add(ParameterValues = new TypeList<TypeFloat32>());
            payload.Add(MidiInputChannelCount = new TypeUInteger32());
            payload.Add(MidiOutputChannelCount = new TypeUInteger32());
            payload.Add(PluginTypeVersion = new TypeUInteger32());
            payload.Add(VendorVersion = new TypeUInteger32());
            payload.Add(VendorString = new TypeString());
        }

        /// <summary>
        /// Leaves IsRequest, the MIDI channel counts, both versions and VendorString as they were.
        /// </summary>
        public void SetDsp(SoundEngine3.DspPlugins.BaseDspPluginInstance dsp)
        {
            // Clearing first lets one message be refilled without keeping parameters from an
            // earlier DSP.
            ParameterNames.Clear();
            ParameterMinValues.Clear();
            ParameterMaxValues.Clear();
            ParameterValues.Clear();

            DspID.Value = (uint)dsp.ID;
            DspType.Value = dsp.DspPlugin.DspType;
            DspName.Text = dsp.Name;

            // The four lists are filled in step, so index i in each describes the same parameter;
            // values are narrowed to float to fit TypeFloat32.
            foreach (var parameter in dsp.Parameters)
            {
                ParameterNames.Add(new TypeString() { Text = parameter.Label });
                ParameterMinValues.Add(new TypeFloat32() { Value = (float)parameter.MinValue });
                ParameterMaxValues.Add(new TypeFloat32() { Value = (float)parameter.MaxValue });
                ParameterValues.Add(new TypeFloat32() { Value = (float)parameter.RawValue });
            }
        }
    }
}
