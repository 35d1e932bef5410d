/*
 * Phases of a render progress report, ending in finished or aborted.
 */
using SoundEngine3.AudioFile;

namespace ValraVo.WindowsManager.Windows.Album
{
	public enum ProgressState
	{
		Started,
		Rendering,
		Finished,
		Aborted
	}
}
