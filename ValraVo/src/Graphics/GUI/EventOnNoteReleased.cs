namespace ValraVo.Graphics.GUI
{
	/// <summary>
	/// The delegate for event, when a note is released.
	/// @param note represents the note of the keyboard button.
	/// </summary>
	public delegate void EventOnNoteReleased(int note);
}
