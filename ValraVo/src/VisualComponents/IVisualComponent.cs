namespace ValraVo.VisualComponents
{
    /// <summary>
    /// A component that draws itself on a graphics display of its own.
    /// </summary>
    public interface IVisualComponent
    {
    }
}
