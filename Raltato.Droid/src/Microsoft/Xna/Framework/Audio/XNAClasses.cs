namespace Microsoft.Xna.Framework.Audio
{
	/// <summary>
	/// OpenALAdapter reports two output channels for Stereo, one otherwise.
	/// </summary>
	public enum AudioChannels
	{
		/// Mono.
		Mono,

		/// Stereo.
		Stereo
	}

	public enum SoundState
	{
		/// SoundEffectInstance is not playing or paused.
		Stopped,

		/// SoundEffectInstance is playing.
		Playing,

		/// SoundEffectInstance is paused.
		Paused
	}
	
}
