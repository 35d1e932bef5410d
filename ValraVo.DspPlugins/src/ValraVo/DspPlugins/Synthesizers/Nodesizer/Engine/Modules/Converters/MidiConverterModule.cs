/*
 * Turns an incoming MIDI stream into three control signals (velocity, frequency and note number)
 * and also passes the MIDI through unchanged. Each buffer is opened with ProcessBegin on the
 * upstream MIDI buffer and closed with ProcessEnd, and the notes are read in between. Each last
 * value is kept in a field, so a signal holds its level across buffers that contain no notes.
 */
using SoundEngine3;
using SoundEngine3.Internal;
using SoundEngine3.DspPlugins.Meta;
using System.Collections.Generic;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine.Modules.Converters
{
    [ModuleDisplay( "Midi To Freq" )]
    public class MidiConverterModule : BaseModule
    {
        /// <summary>
        /// Converter that turns the upstream MIDI buffer into indexable notes for the current
        /// buffer; it is valid between ProcessBegin and ProcessEnd.
        /// </summary>
        MidiMessageToWave mMidiToWave;
        int mPreviousNoteCount;
        /// <summary>
        /// The last emitted values are kept across Process calls so that a buffer with no notes
        /// keeps outputting them.
        /// </summary>
        double mPreviousVelocity;
        double mPreviousFrequency;
        double mPreviousPitch;

        public readonly ModuleInput MidiIn;
        public readonly ModuleOutput VelocityOut;
        public readonly ModuleOutput NoteFrequencyOut;
        public readonly ModuleOutput NotePitchOut;
        public readonly ModuleOutput MidiOut;

        public MidiConverterModule( ModuleManager manager )
            : base( manager )
        {
            // The manager is cast to InternalManager to reach the sound engine context the
            // converter needs.
            mMidiToWave = new MidiMessageToWave( ((InternalManager)manager).SoundEngineContext );

            AddInput( MidiIn = new ModuleInput( "Midi in", IOType.Midi, this ) );
            AddOutput( VelocityOut = new ModuleOutput( "Velocity out", IOType.Audio, this ) );
            AddOutput( NoteFrequencyOut = new ModuleOutput( "Frequency", IOType.Audio, this ) );
            AddOutput( NotePitchOut = new ModuleOutput( "Pitch", IOType.Audio, this ) );
            AddOutput( MidiOut = new ModuleOutput( "Midi out", IOType.Midi, this ) );
        }

        /// <summary>
        /// Nothing is written while MidiIn is disconnected, so the outputs keep whatever their
        /// buffers already hold.
        /// </summary>
        public override void Process()
        {
            if( MidiIn.IsConnected )
            {
                mMidiToWave.ProcessBegin( MidiIn.FromOutput.MidiBuffer );

                // The MIDI is forwarded unchanged, so more modules can follow this one in the
                // chain.
                if( MidiOut.IsConnected )
                    MidiOut.MidiBuffer.AddRange( MidiIn.FromOutput.MidiBuffer );

                mPreviousNoteCount = mMidiToWave.Count;
                if( VelocityOut.IsConnected )
                {
                    VelocityOut.AudioBuffer.Clear();
                    // Each note writes its value from its own start frame to the end of the
                    // buffer. A later note therefore overwrites an earlier one from its own start
                    // onward, and the buffer ends on the last note's value.
                    for( int i = 0; i < mMidiToWave.Count; i++ )
                    {
                        var note = mMidiToWave[ i ];
                        int frameOnDelta = (int)note.DeltaFrameOn;
                        // Velocity is scaled by 1/255: a velocity of 255 gives 1.0 and 127 gives
                        // about 0.498.
                        mPreviousVelocity = note.Velocity * (1d / 255.0);
                        for( int s = frameOnDelta; s < SoundEngineContext.BufferSize; s++ )
                        {
                            VelocityOut.AudioBuffer[ s ] = mPreviousVelocity;
                        }
                    }
                    // When the buffer has no notes, the whole buffer repeats the value held from
                    // an earlier buffer.
                    if( mMidiToWave.Count == 0 )
                        for( int s = 0; s < SoundEngineContext.BufferSize; s++ )
                            VelocityOut.AudioBuffer[ s ] = mPreviousVelocity;
                }

                if( NoteFrequencyOut.IsConnected )
                {
                    NoteFrequencyOut.AudioBuffer.Clear();
                    for( int i = 0; i < mMidiToWave.Count; i++ )
                    {
                        var note = mMidiToWave[ i ];
                        int frameOnDelta = (int)note.DeltaFrameOn;
                        // The frequency is the note key passed through SoundMath.Pow_Note, then
                        // scaled by a fixed factor.
                        mPreviousFrequency = 4.1084625d * SoundMath.Pow_Note( note.NoteKey );
                        for( int s = frameOnDelta; s < SoundEngineContext.BufferSize; s++ )
                        {
                            NoteFrequencyOut.AudioBuffer[ s ] = mPreviousFrequency;
                        }
                    }
                    if( mMidiToWave.Count == 0 )
                        for( int s = 0; s < SoundEngineContext.BufferSize; s++ )
                            NoteFrequencyOut.AudioBuffer[ s ] = mPreviousFrequency;
                }

                if( NotePitchOut.IsConnected )
                {
                    NotePitchOut.AudioBuffer.Clear();
                    for( int i = 0; i < mMidiToWave.Count; i++ )
                    {
                        var note = mMidiToWave[ i ];
                        int frameOnDelta = (int)note.DeltaFrameOn;
                        // The raw note key is output with no scaling.
                        mPreviousPitch = note.NoteKey;
                        for( int s = frameOnDelta; s < SoundEngineContext.BufferSize; s++ )
                        {
                            NotePitchOut.AudioBuffer[ s ] = mPreviousPitch;
                        }
                    }
                    if( mMidiToWave.Count == 0 )
                        for( int s = 0; s < SoundEngineContext.BufferSize; s++ )
                            NotePitchOut.AudioBuffer[ s ] = mPreviousPitch;
                }

                // Paired with the ProcessBegin call above, so it is reached whenever MidiIn is
                // connected.
                mMidiToWave.ProcessEnd();
            }
        }
    }
}
