namespace SharpDepend
{
    /// <summary>
    /// First and Second are the left and right buttons of a two-button dialog: Yes and No.
    /// </summary>
    public enum DialogButtonResult
    {
        Cancel,
        OK,
        Ok = OK,
        Yes,
        No,
        First = Yes,
        Second = No
    }
}
