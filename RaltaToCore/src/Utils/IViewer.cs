/*
 * Contract for a view that exposes its controller, which must be a reference type.
 */
namespace RaltaTo.Core.Utils
{
    public interface IViewer<TController>
        where TController : class
    {
        TController Controller { get; }
    }
}
