namespace ValraVo.Graphics.GUI
{
	/// <summary>
	/// The delegate for event, when a note is pressed.
	/// @param note represents the note of the keyboard button.
	/// </summary>
	public delegate void EventOnNotePressed(int note, int velocity);
}
