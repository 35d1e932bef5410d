using ValraVo.Sequencer;

namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// Host side of a sequencer area: offers the beat snaps the core registers and shows the
	/// selected one.
	/// </summary>
	public interface IBaseAreaInterface
	{
		void OnBeatSnapAdded(Snap snap);
		void OnBeatSnapSelected(Snap snap);
	}
}
