/*
 * Renders engine audio through a DynamicSoundEffectInstance by converting the processor's
 * double-precision output into interleaved 16-bit PCM. Initialize must run before Start, the
 * BufferNeeded callback or Submit, because it creates the playback instance and the byte buffer.
 * Each time the instance asks for data, the callback pulls one block from AudioBufferProcessor
 * into AudioOutput and then calls Submit. Changes to buffer size or sample rate stop playback and
 * processing, update shared state under SoundEngine.SoundLocker, notify the channels and
 * listeners, and then restart.
 */
using System;

using Microsoft.Xna.Framework.Audio;

using OpenTK.Audio.OpenAL;

using SoundEngine3;
using SoundEngine3.AudioIO;
using SoundEngine3.AudioProcessing;

#pragma warning disable 1591

namespace BeltaNix.SoundEngine
{
	public class OpenALAdapter : CommonRenderer
	{
		DynamicSoundEffectInstance mAudioTrack;
		int mBufferSize;
		int mSampleRate;
		AudioChannels mChannels;
		Exception mInitError;

		byte[] mBytesBuffer;

		const string NAME = "OpenAL";

		/// <summary>
		/// The minimum, maximum and preferred sizes all report the same single value, so only one
		/// buffer size is offered.
		/// </summary>
		public override int MinimumBufferSize { get { return mBufferSize; } }
		public override int MaximumBufferSize { get { return mBufferSize; } }
		public override int PreferredBufferSize { get { return mBufferSize; } }
		public override double SampleRate { get { return mSampleRate; } }
		public override int InputChannels { get { return 0; } }
		public override int OutputChannels 
		{ 
			get 
			{
				if (mChannels == AudioChannels.Stereo)
				{
					return 2;
				}
					// Any setting other than Stereo counts as one channel.
					return 1;
			} 
		}
		public override bool Started { get { return mAudioTrack.State == SoundState.Playing; } }

		public OpenALAdapter()
			: base(NAME)
		{
			// These defaults hold only until Initialize overwrites the buffer size and sample
			// rate.
			mBufferSize = 4096;
			mChannels = AudioChannels.Stereo;
			mSampleRate = 44100;

			

		try
			{
				// Each device name serves as both the display name and the identifier that
				// SetSoundDevice later passes to Alc.OpenDevice.
				var devices = OpenTK.Audio.AudioContext.AvailableDevices;

				foreach (string device in devices)
				{
					var driver = new SoundDevice(device, this, device);
					AddSoundDevice(driver);
				}
			}
			catch (Exception e)
			{
				// If enumeration fails, the error is kept and a single placeholder device with an
				// empty identifier is listed instead.
				mInitError = e;
				SoundDevice driver = new SoundDevice("Default test device", this, string.Empty);
				AddSoundDevice(driver);
			}            
		}

		public void Config(int inputChannels, int outputChannels, int bufferSize)
		{
			AudioBufferProcessor.Config(outputChannels, bufferSize);
		}


		protected override void SetBufferSize(int size)
		{
			if (mBufferSize != size)
			{
				AudioBufferProcessor.Stop();
				mAudioTrack.Stop();
				lock (SoundEngine3.SoundEngine.SoundLocker)
				{
					mBufferSize = size;
					SoundEngineAdapter_OnBufferSizeChanged(mBufferSize, mBufferSize, mBufferSize);
					// The buffer holds two bytes per 16-bit sample per channel, so 4096 frames in
					// stereo need (4096+4096)*2 = 16384 bytes.
					mBytesBuffer = new byte[(PreferredBufferSize + PreferredBufferSize) * OutputChannels];
					AudioBufferProcessor.Config(OutputChannels, PreferredBufferSize);
				}
				AudioBufferProcessor.Start();
				mAudioTrack.Play();
			}
		}

		protected override void SetSampleRate(int sampleRate)
		{
			if (mSampleRate != sampleRate)
			{
				AudioBufferProcessor.Stop();
				mAudioTrack.Stop();
				// A DynamicSoundEffectInstance takes its rate at construction, so the instance is
				// disposed and rebuilt with a new BufferNeeded subscription.
				mAudioTrack.Dispose();

				lock (SoundEngine3.SoundEngine.SoundLocker)
				{
					mSampleRate = sampleRate;
					SoundEngineAdapter_OnSampleRateChanged(mSampleRate);
				}

				AudioBufferProcessor.Start();

				mAudioTrack = new DynamicSoundEffectInstance(mSampleRate, mChannels);
				mAudioTrack.BufferNeeded += new Action(mAudioTrack_BufferNeeded);                

				mAudioTrack.Play();
			}
		}

		public override void Initialize(int bufferSize, int sampleRate)
		{
			mBufferSize = bufferSize;
			mSampleRate = sampleRate;

			SoundEngineAdapter_OnInputChannelChanged(0);
			// Output is reported as two channels here regardless of mChannels, and the callback
			// reads channels 0 and 1.
			SoundEngineAdapter_OnOutputChannelChanged(2);
			SoundEngineAdapter_OnSampleRateChanged(mSampleRate);
			SoundEngineAdapter_OnBufferSizeChanged(mBufferSize, mBufferSize, mBufferSize);

			mBytesBuffer = new byte[(PreferredBufferSize + PreferredBufferSize) * OutputChannels];

			mAudioTrack = new DynamicSoundEffectInstance(mSampleRate, mChannels);
			mAudioTrack.BufferNeeded += new Action(mAudioTrack_BufferNeeded);

			Config(InputChannels, OutputChannels, PreferredBufferSize);
		}

		void SoundEngineAdapter_OnSampleRateChanged(double sampleRate)
		{
			AudioInput.SampleRate = sampleRate;
			AudioOutput.SampleRate = sampleRate;

			RaiseOnSampleRateChanged(sampleRate);
		}

		void SoundEngineAdapter_OnBufferSizeChanged(int min, int max, int preferred)
		{
			foreach (Channel channel in AudioInput.Channels)
			{
				channel.SetBufferSize(preferred);
			}

			foreach (Channel channel in AudioOutput.Channels)
			{
				channel.SetBufferSize(preferred);
			}

			RaiseOnBufferSizeChanged(min, max, preferred);
		}

		void SoundEngineAdapter_OnInputChannelChanged(int channels)
		{
			AudioInput.SetChannels(channels, PreferredBufferSize);
			RaiseOnInputChannelChanged(channels);
		}

		void SoundEngineAdapter_OnOutputChannelChanged(int channels)
		{
			AudioOutput.SetChannels(channels, PreferredBufferSize);
			RaiseOnOutputChannelChanged(channels);
		}           

		void mAudioTrack_BufferNeeded()
		{
			// The output is cleared first so the processor fills a zeroed block.
			AudioOutput.Clear();
			AudioBufferProcessor.GetBuffer(AudioOutput);
			Submit(AudioOutput.Channels[0].Samples, AudioOutput.Channels[1].Samples);
		}     

		public void Submit(double[] left, double[] right)
		{
			var buffer = mBytesBuffer.Length;

			// The length is unsigned, so decrementing past index 0 wraps to uint.MaxValue and ends
			// the loop after the first sample.
			var length = (uint)left.Length;

			if (right == null)
			{
				for (--length; length != uint.MaxValue; --length)
				{
					// Samples are scaled in place, so the caller's arrays end up holding the
					// clamped PCM values. For example, 0.5 becomes 16383.5, which truncates to
					// 16383 and is stored as bytes 0xFF then 0x3F.
					left[length] *= 32767;

					if (left[length] > 32767)
					{
						left[length] = 32767;
					}
					else if (left[length] < -32768)
					{
						left[length] = -32768;
					}

					var lvalue = ((int)left[length]);

					// The write index walks down from the end of the buffer, so the high byte is
					// written first and the low byte ends up at the lower address, giving
					// little-endian order.
					mBytesBuffer[--buffer] = (byte)(lvalue >> 8);
					mBytesBuffer[--buffer] = (byte)(lvalue);
				}
			}
			else
			{
				for (--length; length != uint.MaxValue; --length)
				{
					left[length] *= 32767;
					right[length] *= 32767;

					if (left[length] > 32767)
					{
						left[length] = 32767;
					}
					else if (left[length] < -32768)
					{
						left[length] = -32768;
					}

					if (right[length] > 32767)
					{
						right[length] = 32767;
					}
					else if (right[length] < -32768)
					{
						right[length] = -32768;
					}

					var lvalue = ((int)left[length]);
					var rvalue = ((int)right[length]);

					// Written backward, so the right sample goes first and the left one lands before it.
					mBytesBuffer[--buffer] = (byte)(rvalue >> 8);
					mBytesBuffer[--buffer] = (byte)rvalue;

					mBytesBuffer[--buffer] = (byte)(lvalue >> 8);
					mBytesBuffer[--buffer] = (byte)lvalue;
				}
			}

			// The whole byte buffer is submitted no matter how many samples were written.
			mAudioTrack.SubmitBuffer(mBytesBuffer, 0, mBytesBuffer.Length);
		}
    

		public override void SetSoundDevice(SoundDevice soundDevice)
		{
			if (soundDevice == null)
				try
				{
					// Passing null releases the current device, and any error during closing is
					// ignored.
					Alc.CloseDevice(Alc.GetCurrentContext().Handle);
				}
				catch (Exception)
				{
				}
			else
			{
				var device = OpenTK.ContextHandle.Zero;
				var deviceHandle = Alc.OpenDevice((string)soundDevice.DeviceIdentifier);

				if (deviceHandle != IntPtr.Zero)
				{
					// An empty attribute list lets OpenAL use its default context settings.
					var attribute = new int[0];
					device = Alc.CreateContext(deviceHandle, attribute);

					if (device != OpenTK.ContextHandle.Zero)
					{
						Alc.MakeContextCurrent(device);
					}
				}
			}
		}

		public override void Start()
		{
			AudioBufferProcessor.Start();
			mAudioTrack.Play();
		}

		public override void Stop()
		{
			// The guard lets Stop run before Initialize has created the track.
			if (mAudioTrack != null)
			{
				AudioBufferProcessor.Stop();
				mAudioTrack.Stop();
			}
		}

		public override void Dispose()
		{
			if (mAudioTrack != null)
			{
				mAudioTrack.Dispose();
			}
		}

		protected override void OnRequestUpdateParameters(out int sampleRate, out BufferSizes bufferSize)
		{
			sampleRate = mSampleRate;
			// The stored size is cast straight to the BufferSizes enum.
			bufferSize = (BufferSizes)mBufferSize;
		}

		/// <summary>
		/// Nothing is read here, since the adapter reports zero input channels.
		/// </summary>
		protected override void FeatchInput()
		{

		}
	}
}
