using System;
using System.Collections.Generic;
using RaltaTo.Core;
using RaltaTo.Core.DspPlugins;
using SoundEngine3.AudioProcessing;
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;

namespace ValraVo.DspPlugins.Synthesizers
{
   /// <summary>
   /// Plugin that collects received MIDI messages and re-emits them on a chosen output port,
   /// rewriting each message's channel.
   /// </summary>
   class MidiTerminal : CoreDspSynthesizerPlugin
   {
      /// <summary>
      /// Gets the port midi messages will be exported from.
      /// </summary>
      public int Port { get { return (int)mPort; } set { mPort = value; } }

      /// <summary>
      /// Gets the midi channel midi messages will be exported by.
      /// </summary>
      public byte Channel { get { return (byte)mChannel; } set { mChannel = value; } }

      /// <summary>
      /// List of recieved midi messages, sent from DAW, the sequencer.
      /// </summary>
      List<MidiMessage> mMidiMessages = new List<MidiMessage>(32);

      /// <summary>
      /// Port and channel are stored as doubles because the host parameters read and write them
      /// directly; the public properties truncate them to int and byte.
      /// </summary>
      double mPort;
      double mChannel;

      /// <summary>
      /// Creates new instance of the midi terminal.
      /// </summary>
      public MidiTerminal(RaltaToContext application, DspPluginInfo dspPlugin) : base(application, dspPlugin)
      {
         // Produces no audio, only MIDI output, so OnProcess is left empty.
         SupportAudioProcessing = false;

         ParameterPropertiesDirect Port = new ParameterPropertiesDirect(this);
         Port.Label = "Port";
         Port.MinValue = 0;
         // Port range 0..32; a host value such as 3.7 is reported as port 3 after truncation.
         Port.MaxValue = 32;
         Port.DirectGet += () => this.mPort;
         Port.DirectSet += (double value) => this.mPort = value;
         Port.OnValueChanged += parameter => parameter.Display = this.Port.ToString();
         AddParameter(Port);

         ParameterPropertiesDirect Channel = new ParameterPropertiesDirect(this);
         Channel.Label = "Channel";
         Channel.MinValue = 0;
         // Channel range is 0..127, wider than the 16 channels of a MIDI status byte; the value is
         // written to MidiData.Channel as is.
         Channel.MaxValue = 127;
         Channel.DirectGet += () => this.mChannel;
         Channel.DirectSet += (double value) => this.mChannel = value;
         Channel.OnValueChanged += parameter => parameter.Display = this.Channel.ToString();
         AddParameter(Channel);
      }

      /// <summary>
      /// Gets the plugin info.
      /// </summary>
      public override String PluginInfo { get { return DspPluginInfo.DefaultPluginInfo; } }

      /// <summary>
      /// Gets the plugin version.
      /// </summary>
      public override Version Version { get { return DspPluginInfo.DefaultVersion; } }

      public override void OnProcess(BaseAudioBuffer output)
      {
      }

      /// <summary>
      /// Occurs when processing events to in-going midi messages.
      /// </summary>
      /// <param name="midiMessages">List to all recieved midi messages at that time sent from DAW, the sequencer.</param>
      protected override void OnProcessEvents(List<MidiMessage> midiMessages)
      {
         // Messages are buffered until ProcessOutputEvents drains them, so several event batches
         // received before one output pass are all forwarded together.
         mMidiMessages.AddRange(midiMessages);
      }

      /// <summary>
      /// Process out-going midi messages.
      /// </summary>
      /// <param name="outputEvents">The output midi events that should be exported as output of the DSP, which means the DAW, the sequencer.</param>
      /// <param name="port">The out-port the messages should be exported from.</param>
      public override void ProcessOutputEvents(List<MidiMessage> outputEvents, out int port)
      {
         #region Set Port
         // The out port is assigned before the count check so it is always set, even when nothing
         // is sent.
         port = Port;
         #endregion

         #region Output Events
         int count = mMidiMessages.Count;

         if (count > 0)
         {
            for (int i = 0; i < count; i++)
            {
               MidiMessage midi = mMidiMessages[i];

               // Every forwarded message gets the current channel, whatever channel it arrived on.
               midi.MidiData.Channel = Channel;

               outputEvents.Add(midi);
            }

            // Clearing after forwarding keeps each message from being sent twice.
            mMidiMessages.Clear();
         }
         #endregion
      }
   }
}
