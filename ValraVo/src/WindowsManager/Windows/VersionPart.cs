/*
 * The four parts of a version number, from major to revision.
 */
namespace ValraVo.WindowsManager.Windows
{
	public enum VersionPart
	{
		Major,
		Minor,
		Build,
		Revision
	}
}
