/*
 * Saves and restores the chosen audio, MIDI and graphics devices in the storage node passed to the
 * base class. LoadStorage reads each device as an "owner:name" string and matches it against the
 * plugins now available. It falls back to the first audio device or the default graphics device
 * when nothing matches, while MIDI is handed to the handler by name. SaveSettings clears the five
 * properties and writes back whatever devices are current, using the same string format that
 * LoadStorage parses.
 */
using System;

using SharpDepend.Storage;
using RaltaTo.Core.Storage;
using SharpDepend;
using ValraVo.Graphics.Manager;
using SharpDepend.Datatypes;
using SoundEngine3.MIDI;
using SoundEngine3;
using RaltaTo.Core;

namespace ValraVo
{
	public class SettingsManager : StorageableInstance
	{
		private const string AUDIO_BUFFER_SIZE = "AudioBufferSize";
		private const string AUDIO_SAMPLE_RATE = "AudioSampleRate";
		private const string AUDIO_DEVICE = "AudioDevice";
		private const string MIDI_DEVICE = "MidiDevice";
		private const string GRAPHICS_DEVICE = "GraphicsDevice";
		IValraVoApplication mApplication;
		CustomNode mNode;

		public SettingsManager(IValraVoApplication application, CustomNode node)
			: base(node)
		{
			mApplication = application;
			mNode = node;
		}

		public override void LoadStorage()
		{
			// The 2048 and 44100 defaults apply when the properties are absent, and are passed on
			// only if a saved audio device is matched below.
			int audioBufferSize = Storage.GetPropertyValue<int>(AUDIO_BUFFER_SIZE, 2048);
			var audioSampleRate = Storage.GetPropertyValue<int>(AUDIO_SAMPLE_RATE, 44100);
			var audioDevicePath = Storage.GetPropertyValue(AUDIO_DEVICE);
			// Stays true unless a saved device is found, which triggers the fallback device after
			// the search.
			var notApply = true;

			if (audioDevicePath != null)
			{
				// The first part is compared with the plugin owner's name and the second with the
				// device name.
				var splt = audioDevicePath.Split(':');
				foreach (var item in mApplication.Core.SoundEngine.AudioManager.Plugins)
				{
					if (item.PluginOwner.Name.Equals(splt[0]) &&
						  item.Name.Equals(splt[1]) )
					{
						mApplication.Core.SoundEngine.AudioManager.SetPluginDevice(item, audioBufferSize, audioSampleRate);
						notApply = false;
						break;
					}
				}
			}

			// Reached when nothing was saved or the saved device is no longer listed; the stored
			// buffer size and sample rate are not used in that case.
			if (notApply)
				mApplication.Core.SoundEngine.AudioManager.SetFirstPluginDevice();

			var midiDevicePath = Storage.GetPropertyValue(MIDI_DEVICE);
			if (midiDevicePath != null)
			{
				var split = midiDevicePath.Split(':');
				// No match is attempted here: the handler gets owner and device name to select
				// later, and nothing is chosen when no MIDI device was saved.
				mApplication.Core.SoundEngine.MidiHandler.SetPluginDeviceWhenAvailable(split[0], split[1]);
			}

			var graphicsDevicePath = Storage.GetPropertyValue(GRAPHICS_DEVICE);
			// As with audio, a saved device that is no longer available falls back to the default.
			notApply = true;
			if (graphicsDevicePath != null)
			{
				// Unlike audio, the second part is matched against GraphicDevice.DeviceName, the
				// same value SaveSettings writes.
				var graphicsSplit = graphicsDevicePath.Split(':');
				foreach (var item in mApplication.Core.GraphicsManager.Plugins)
				{
					if (item.PluginOwner.Name.Equals(graphicsSplit[0]) &&
						  item.GraphicDevice.DeviceName.Equals(graphicsSplit[1]))
					{
						mApplication.Core.GraphicsManager.SetPluginDevice(item);
						notApply = false;
						break;
					}
				}
			}

			if (notApply)
				mApplication.Core.GraphicsManager.SetDefaultPluginDevice();
		}

		internal void SaveSettings()
		{
			// we need to regenerate
			// we should just remove the settings properties and recreate those

			Storage.RemoveProperty(AUDIO_BUFFER_SIZE);
			// Removing first means a device that is no longer current leaves no stale entry
			// behind.
			Storage.RemoveProperty(AUDIO_SAMPLE_RATE);
			Storage.RemoveProperty(AUDIO_DEVICE);
			Storage.RemoveProperty(MIDI_DEVICE);
			Storage.RemoveProperty(GRAPHICS_DEVICE);

			var core = mApplication.Core;

			if (core.SoundEngine.AudioManager.CurrentDevice != null)
			{
				var currentDevice = core.SoundEngine.AudioManager.CurrentDevice;
				var pathToDevice = currentDevice.PluginOwner.Name + ":" + currentDevice.Name;
				// Buffer size and sample rate are written only alongside an audio device, so
				// without one the next load falls back to the defaults.
				Storage.AddProperty(AUDIO_DEVICE, pathToDevice);
				Storage.AddProperty(AUDIO_BUFFER_SIZE, core.SoundEngine.AudioManager.PreferredBufferSize);
				// Cast to int because LoadStorage reads this property as an int.
				Storage.AddProperty(AUDIO_SAMPLE_RATE, (int)(core.SoundEngine.AudioManager.SampleRate));
			}

			if (core.SoundEngine.MidiHandler.CurrentDevice != null)
			{
				var midiCurrentDevice = core.SoundEngine.MidiHandler.CurrentDevice;
				var pathToMidiDevice = midiCurrentDevice.PluginOwner.Name + ":" + midiCurrentDevice.Name;
				Storage.AddProperty(MIDI_DEVICE, pathToMidiDevice);
			}

			if (core.GraphicsManager.CurrentDevice.GraphicDevice != null)
			{
				var currentGDevice = core.GraphicsManager.CurrentDevice;
				var pathToGDevice = currentGDevice.PluginOwner.Name + ":" + currentGDevice.GraphicDevice.DeviceName;
				Storage.AddProperty(GRAPHICS_DEVICE, pathToGDevice);
			}
		}
	}
}
