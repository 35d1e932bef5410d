using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SteganoMidi
{
	/// <summary>
	/// Reads a standard MIDI file chunk by chunk into its header, track headers and messages, and
	/// gathers each track's name and notes, the division and the first tempo into a
	/// HumanReadableMidi.
	/// </summary>
	class MidiFileReader
	{
		/// <summary>
		/// Reads the whole file from the stream.
		/// </summary>
		/// <param name="mode">The header's file type: "0" one track, "1" tracks played together, "2" sequences of their own.</param>
		/// <param name="division">Ticks a quarter note.</param>
		/// <param name="length">The tick of the last event of the longest track.</param>
		public void ReadFile (Stream stream, out string mode, out int division, out long length, HumanReadableMidi midi)
		{
			BinaryReader reader = new BinaryReader (stream);
			MidiFileHeader header = new MidiFileHeader ();
			header.HeaderType = reader.ReadChars (4);
			header.DataLength = reader.ReadBytes (4);
			if (new string (header.HeaderType) != "MThd")
				throw new InvalidDataException ("Not a MIDI file.");
			byte[] headerData = reader.ReadBytes (ToInt (header.DataLength, 0, 4));
			header.FileType = (short)ToInt (headerData, 0, 2);
			header.CountTracks = (short)ToInt (headerData, 2, 2);
			header.Division = (short)ToInt (headerData, 4, 2);

			mode = header.FileType.ToString ();
			division = header.Division;
			length = 0;
			midi.Division = header.Division;
			// The tempo of a file that sets none.
			midi.Tempo = 120;
			bool tempoSet = false;

			for (int read = 0; read < header.CountTracks;) {
				MidiTrackHeader trackHeader = new MidiTrackHeader ();
				trackHeader.HeaderType = reader.ReadChars (4);
				trackHeader.DataLength = ToInt (reader.ReadBytes (4), 0, 4);
				byte[] data = reader.ReadBytes (trackHeader.DataLength);
				if (data.Length < trackHeader.DataLength)
					throw new EndOfStreamException ("The MIDI file ends inside a chunk.");
				// Chunks of other types are skipped, as the standard asks.
				if (new string (trackHeader.HeaderType) != "MTrk")
					continue;
				read++;
				length = Math.Max (length, ReadTrack (data, midi, ref tempoSet));
			}
		}

		/// <summary>
		/// Adds the track's name and notes to the map; returns the tick of its last event. A note is
		/// ended by the next note off (or note on of velocity 0) of its key and channel.
		/// </summary>
		long ReadTrack (byte[] data, HumanReadableMidi midi, ref bool tempoSet)
		{
			PatternDataMap track = new PatternDataMap ();
			track.Name = string.Empty;
			Dictionary<int, Queue<MidiDataMap>> playing = new Dictionary<int, Queue<MidiDataMap>> ();
			BinaryReader reader = new BinaryReader (new MemoryStream (data));
			long tick = 0;
			byte runningStatus = 0;
			while (reader.BaseStream.Position < data.Length) {
				MidiMessage message = ReadMessage (reader, ref runningStatus);
				tick += ToVariableLength (message.Time);
				int type = message.MessageType & 0xF0;
				if (message.MessageType == 0xFF) {
					if (message.MessageData [0] == 0x03 && track.Name.Length == 0)
						track.Name = Encoding.UTF8.GetString (message.MessageData, 1, message.MessageData.Length - 1);
					else if (message.MessageData [0] == 0x51 && !tempoSet) {
						midi.Tempo = (int)Math.Round (60000000.0 / ToInt (message.MessageData, 1, 3));
						tempoSet = true;
					}
				} else if (type == 0x90 && message.MessageData [1] > 0) {
					MidiDataMap note = new MidiDataMap ();
					note.Start = (int)tick;
					note.NoteKey = message.MessageData [0];
					note.Velocity = message.MessageData [1];
					note.WichPatternIndex = midi.Tracks.Count;
					int key = (message.MessageType & 0x0F) << 8 | note.NoteKey;
					if (!playing.ContainsKey (key))
						playing [key] = new Queue<MidiDataMap> ();
					playing [key].Enqueue (note);
					track.Notes.Add (note);
				} else if (type == 0x80 || type == 0x90) {
					Queue<MidiDataMap> notes;
					int key = (message.MessageType & 0x0F) << 8 | message.MessageData [0];
					if (playing.TryGetValue (key, out notes) && notes.Count > 0) {
						MidiDataMap note = notes.Dequeue ();
						note.Length = (int)tick - note.Start;
					}
				}
			}
			// Notes still playing at the end of the track last until its last event.
			foreach (Queue<MidiDataMap> notes in playing.Values) {
				foreach (MidiDataMap note in notes)
					note.Length = (int)tick - note.Start;
			}
			if (track.Notes.Count > 0)
				track.Start = track.Notes [0].Start;
			midi.Tracks.Add (track);
			return tick;
		}

		/// <summary>
		/// Reads one event: its delta time, status and data. A data byte where a status is due
		/// repeats the status before (running status). Meta messages keep their type as the first
		/// data byte; system exclusive messages keep their data.
		/// </summary>
		static MidiMessage ReadMessage (BinaryReader reader, ref byte runningStatus)
		{
			MidiMessage message = new MidiMessage ();
			message.Time = ReadVariableLength (reader);

			byte status = reader.ReadByte ();
			int firstData = -1;
			if (status < 0x80) {
				if (runningStatus == 0)
					throw new InvalidDataException ("MIDI data byte without a status.");
				firstData = status;
				status = runningStatus;
			}
			message.MessageType = status;

			if (status == 0xFF) {
				byte metaType = reader.ReadByte ();
				byte[] metaData = reader.ReadBytes ((int)ToVariableLength (ReadVariableLength (reader)));
				message.MessageData = new byte[metaData.Length + 1];
				message.MessageData [0] = metaType;
				metaData.CopyTo (message.MessageData, 1);
			} else if (status == 0xF0 || status == 0xF7) {
				message.MessageData = reader.ReadBytes ((int)ToVariableLength (ReadVariableLength (reader)));
			} else {
				runningStatus = status;
				int type = status & 0xF0;
				message.MessageData = new byte[type == 0xC0 || type == 0xD0 ? 1 : 2];
				for (int i = 0; i < message.MessageData.Length; i++)
					message.MessageData [i] = i == 0 && firstData >= 0 ? (byte)firstData : reader.ReadByte ();
			}
			return message;
		}

		/// <summary>
		/// The bytes of a variable-length quantity: 7 bits a byte, the high bit set on all but the last.
		/// </summary>
		static byte[] ReadVariableLength (BinaryReader reader)
		{
			List<byte> bytes = new List<byte> ();
			byte b;
			do {
				b = reader.ReadByte ();
				bytes.Add (b);
			} while ((b & 0x80) != 0);
			return bytes.ToArray ();
		}

		static long ToVariableLength (byte[] bytes)
		{
			long value = 0;
			foreach (byte b in bytes)
				value = (value << 7) | (uint)(b & 0x7F);
			return value;
		}

		/// <summary>
		/// The big-endian number in count bytes from offset.
		/// </summary>
		static int ToInt (byte[] bytes, int offset, int count)
		{
			int value = 0;
			for (int i = 0; i < count; i++)
				value = (value << 8) | bytes [offset + i];
			return value;
		}
	}
}
