namespace SharpDepend
{
    /// <summary>
    /// Callers use several spellings for the same set of buttons.
    /// </summary>
    public enum DialogButtons
    {
        OK,
        Ok = OK,
        YesNo,
        YesOrNo = YesNo,
        OkCancel,
        OKCancel = OkCancel,
        OkOrCancel = OkCancel,
        ConfirmCancel
    }
}
