/*
 * Turns MIDI note-on and note-off messages into a fading level for each listener. Listeners are
 * keyed by their pattern and by their track's synthesizer. ProcessMessages raises or lowers the
 * press count of each matching listener, and each Update call steps every listener's level and
 * passes it to that listener's callback.
 */
using System;
using SoundEngine3.AudioContent;
using SoundEngine3.SequenceContent;
using System.Collections.Generic;
using SoundEngine3.MIDI.Meta;

namespace ValraVo.Misc
{
	public class NoteTriggerManager
	{
		public class NoteTriggerListener
		{
			private const double SPEED = 0.1;
			
			public Pattern SelectedPattern;
			public Track SelectedTrack;
			
			public Action<Pattern, double> CallbackForPattern;
			public Action<Track, double> CallbackForTrack;
			
			/// <summary>
			/// Counts notes still held, so overlapping notes keep the level up until the last one
			/// is released.
			/// </summary>
			internal int mPressCount;
			private double mDiodValue;
			private bool mRunning;

			// 1 is max, 0 is min
			
			
			internal void NoteOn()
			{
				mPressCount++;
				mDiodValue = 1;
				mRunning = true;
			}
			
			internal void NoteOff()
			{
				mPressCount--;
			}
			
			/// <summary>
			/// Each step reports the level, then lowers it by SPEED. After a note-on the callback
			/// gets 1, 0.9, 0.8 and so on. While a note is held, the level is lifted back to 0.5 at
			/// each step. Once all notes are released, the level falls until it drops below 0, is
			/// reported as 0, and the listener stops until the next note-on.
			/// </summary>
			internal void Update()
			{
				if(mRunning)
				{
					if(mPressCount > 0)
					{
						if(mDiodValue < 0.5)
						{
							mDiodValue = 0.5;
						}
					}
					else
					{
						if(mDiodValue < 0)
						{
							mDiodValue = 0;
							mRunning = false;
						}
					}
					
					// A pattern takes precedence over a track when both are set.
					if(SelectedPattern != null)
						CallbackForPattern(SelectedPattern, mDiodValue);
					else if(SelectedTrack != null)
						CallbackForTrack(SelectedTrack, mDiodValue);
					
					mDiodValue -= SPEED;
				}
			}
		}
		
		IValraVoApplication mApplication;
		
		Dictionary<Pattern, NoteTriggerListener> mListenerByPattern = new Dictionary<Pattern, NoteTriggerListener>();
		Dictionary<ParameterizedAudioInstance, NoteTriggerListener> mListenerByTrack = new Dictionary<ParameterizedAudioInstance, NoteTriggerListener>();
		
		public NoteTriggerManager(IValraVoApplication application)
		{
			mApplication = application;
			
		}
		
		public void AddListener(NoteTriggerListener listener)
		{
			Pattern pattern = listener.SelectedPattern;
			var dsp = (listener.SelectedTrack == null ? null : listener.SelectedTrack.DspSynthesizer);
			
			// The pattern and synthesizer are read now, so the delegate uses these keys even if
			// the listener changes later. Adding a key that is already present makes
			// Dictionary.Add throw.
			mApplication.Core.ZSController.InvokeNowOrLater(delegate
               {
					if(pattern != null)
					{
						mListenerByPattern.Add(pattern, listener);
					}
					
					if(dsp != null)
					{
						mListenerByTrack.Add(dsp, listener);
					}
	          	});
		}
		
		public void RemoveListener(NoteTriggerListener listener)
		{
			Pattern pattern = listener.SelectedPattern;
			// The keys come from the listener's fields at removal time, so they must match the
			// ones it had when added.
			var dsp = (listener.SelectedTrack == null ? null : listener.SelectedTrack.DspSynthesizer);
			
			mApplication.Core.ZSController.InvokeNowOrLater(delegate
               {
					if(pattern != null)
					{
						mListenerByPattern.Remove(pattern);
					}
					
					if(dsp != null)
					{
						mListenerByTrack.Remove(dsp);
					}
	          	});
		}
		
		public void ProcessMessages(List<MidiMessage> midiMessages)
		{
			for(int i = 0; i < midiMessages.Count; i++)
			{
				MidiMessage msg = midiMessages[i];
				ProcessMessages(ref msg);
			}
		}
		
		public void ProcessMessages(ref MidiMessage midi)
		{
			var currentMapping = mListenerByPattern;
			var currentMapping2 = mListenerByTrack;
			
			if(midi.FromPattern != null && currentMapping.ContainsKey(midi.FromPattern))
			{
				// 144 and 128 are the MIDI note-on and note-off status bytes for the first
				// channel; other statuses and channels are ignored.
				if(midi.MidiData.StatusByte == 144)
				{
					currentMapping[midi.FromPattern].NoteOn();
				}
				else if(midi.MidiData.StatusByte == 128)
				{
					currentMapping[midi.FromPattern].NoteOff();
				}
			}
			
			if(midi.SendToTrack != null && currentMapping2.ContainsKey(midi.SendToTrack))
			{
				if(midi.MidiData.StatusByte == 144)
				{
					currentMapping2[midi.SendToTrack].NoteOn();
				}
				else if(midi.MidiData.StatusByte == 128)
				{
					currentMapping2[midi.SendToTrack].NoteOff();
				}
			}
		}
		
		public void Update()
		{
			foreach(var kvp in mListenerByPattern)
			{
				kvp.Value.Update();
			}
			
			foreach(var kvp in mListenerByTrack)
			{
				kvp.Value.Update();
			}
		}
	}
}
