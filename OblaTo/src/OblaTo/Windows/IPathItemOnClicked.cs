/*
 * Declares one callback that receives the PathItem that was clicked.
 */
namespace OblaTo.Windows
{
    public interface IPathItemOnClicked
    {
        void PathItemClicked(PathItem pathItem);
    }
}
