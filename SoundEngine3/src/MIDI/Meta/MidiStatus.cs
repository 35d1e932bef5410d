/*
 * MIDI status byte values. The channel messages, 0x80 to 0xE0, are listed with the low four bits,
 * which hold the channel number in MIDI, set to zero. The system messages from 0xF1 upward are
 * complete bytes.
 */
namespace SoundEngine3.MIDI.Meta
{
	public enum MidiStatus : int
	{
		ACTIVE_SENSING        =0xFE ,
		CHANNEL_PRESSURE      =0xD0,
		CONTINUE              =0xFB ,
		CONTROL_CHANGE        =0xB0,
		END_OF_EXCLUSIVE      =0xF7 ,
		MIDI_TIME_CODE        =0xF1 ,
		NoteOff               =0x80,
		NoteOn                =0x90,
		PITCH_BEND            =0xE0,
		POLY_PRESSURE         =0xA0,
		PROGRAM_CHANGE        =0xC0,
		SONG_POSITION_POINTER =0xF2 ,
		SONG_SELECT           =0xF3 ,
		START                 =0xFA ,
		STOP                  =0xFC ,
		SYSTEM_RESET          =0xFF ,
		TIMING_CLOCK          =0xF8 ,
		TUNE_REQUEST          =0xF6 ,
	}
}
