namespace SharpDepend
{
    /// <summary>
    /// Touch input of one native element; implementations are also an ITouchControl.
    /// </summary>
    public interface IMultiTouch
    {
    }
}
