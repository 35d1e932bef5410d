namespace SharpDepend
{
    /// <summary>
    /// The platform which runs caltenex studio 3.
    /// </summary>
    public enum Platform
    {
        /// <summary>
        /// Values follow declaration order, WindowsDesktop being 0; reordering changes them.
        /// </summary>
        WindowsDesktop,
        Mac,
        Linux,
        Windows81,
        Windows10,
        WindowsPhone70,
        WindowsPhone80,
        Android,
        iOS,
        Xbox360,
        XboxOne
    }
}
