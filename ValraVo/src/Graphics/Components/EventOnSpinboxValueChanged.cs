namespace ValraVo.Graphics.Components
{
    /// <summary>
    /// Delegate carrying the Spinbox that changed and its new integer value.
    /// </summary>
    public delegate void EventOnSpinboxValueChanged(Spinbox sender, int value);
}
