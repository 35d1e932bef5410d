/*
 * Holds two MIDI routing modules. PitchSpreadModule copies every incoming message to four outputs
 * and detunes the note-on copies by fixed fractions of a spread parameter. Voice4Module groups
 * messages through a MidiMessageHandler and sends each group to one of four outputs chosen by the
 * group's key.
 */
using SoundEngine3.DspPlugins;
using SoundEngine3.DspPlugins.Meta;
using SoundEngine3.MIDI.Meta;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Converters
{
    [ModuleDisplay( "Midi Spread" )]
    public class PitchSpreadModule : BaseModule
    {
        /// <summary>
        /// The spread amount, read and written through the "Spd" parameter's direct get and set
        /// hooks.
        /// </summary>
        double mSpread;

        ModuleInput In;
        ModuleOutput Out1;
        ModuleOutput Out2;
        ModuleOutput Out3;
        ModuleOutput Out4;


        public PitchSpreadModule( ModuleManager manager )
            : base( manager )
        {
            AddInput( In = new ModuleInput( "In", IOType.Midi, this ) );
            // Each output label gives the factor its copy's detune is multiplied by.
            AddOutput( Out1 = new ModuleOutput( "1.0", IOType.Midi, this ) );
            AddOutput( Out2 = new ModuleOutput( "0.5", IOType.Midi, this ) );
            AddOutput( Out3 = new ModuleOutput( "-0.5", IOType.Midi, this ) );
            AddOutput( Out4 = new ModuleOutput( "-1.0", IOType.Midi, this ) );
            var parameter = new InputModuleParameter( this, "Spd", 1, IOType.Audio );
            parameter.Display = "Spead";
            // The parameter range is -1 to 1, so a negative spread reverses the direction of the
            // detune.
            parameter.MinValue = -1;
            parameter.MaxValue = 1;
            parameter.DirectGet += () =>
            {
                return mSpread;
            };
            parameter.DirectSet += ( value ) =>
            {
                mSpread = value;
            };
            AddParameter( parameter );
        }

        public override void Process()
        {
            if( In.IsConnected )
            {
                // Read once, so every message in this buffer uses the same spread.
                var spead = mSpread;
                for( int i = 0, c = In.FromOutput.MidiBuffer.Count; i < c; i++ )
                {
                    MidiMessage m = In.FromOutput.MidiBuffer[ i ];
                    MidiMessage msg0 = m;
                    MidiMessage msg1 = m;
                    MidiMessage msg2 = m;
                    MidiMessage msg3 = m;
                    // Only note-on copies are detuned. Other messages reach all four outputs
                    // unchanged, which keeps each output's stream complete.
                    if( m.MidiData.Status == MidiStatus.NoteOn )
                    {
                        // Example: with a spread of 0.4, the offsets are +0.4, +0.2, -0.2 and
                        // -0.4, added to the existing DetuneFloat.
                        msg0.DetuneFloat += 1 * spead;
                        msg1.DetuneFloat += 0.5 * spead;
                        msg2.DetuneFloat += -0.5 * spead;
                        msg3.DetuneFloat += -1 * spead;
                    }
                    Out1.AddMidiMessage( msg0 );
                    Out2.AddMidiMessage( msg1 );
                    Out3.AddMidiMessage( msg2 );
                    Out4.AddMidiMessage( msg3 );
                }
            }
        }
    }

    [ModuleDisplay( "Midi Voice 4" )]
    public class Voice4Module : BaseModule
    {
        /// <summary>
        /// Keeps its own grouping state across Process calls, so it belongs to this module
        /// instance.
        /// </summary>
        MidiMessageHandler mMidiHandler = new MidiMessageHandler();

        public readonly ModuleInput MidiIn;
        public readonly ModuleOutput[] MidiNoteOuts;

        public Voice4Module( ModuleManager manager )
            : base( manager )
        {
            AddInput( MidiIn = new ModuleInput( "In", IOType.Midi, this ) );
            MidiNoteOuts = new ModuleOutput[ 4 ];
            for( int i = 0; i < MidiNoteOuts.Length; i++ )
            {
                MidiNoteOuts[ i ] = new ModuleOutput( "Out" + ( i + 1 ), IOType.Midi, this );
                AddOutput( MidiNoteOuts[ i ] );
            }
        }

        public override void Process()
        {
            if( MidiIn.IsConnected )
            {
                // ProcessMidi returns the messages grouped under integer keys, and each key
                // selects an output.
                var msgGrouped = mMidiHandler.ProcessMidi( MidiIn.FromOutput.MidiBuffer );
                if( msgGrouped.Count > 0 )
                {
                    foreach( var item in msgGrouped )
                    {
                        int key = item.Key;
                        // Keys past the last output are clamped to it. For example, key 5 goes to
                        // the fourth output (index 3).
                        if( key >= MidiNoteOuts.Length )
                            key = MidiNoteOuts.Length - 1;
                        for( int i = 0; i < item.Value.Count; i++ )
                        {
                            MidiNoteOuts[ key ].AddMidiMessage( item.Value[ i ].Message );
                        }
                    }
                }
            }
        }
    }
}
