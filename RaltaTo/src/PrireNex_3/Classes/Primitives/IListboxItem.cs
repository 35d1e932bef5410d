/*
 * Lets a list row react to selection changes and re-layout requests.
 */
namespace RaltaTo.Classes.Primitives
{
    public interface IListboxItem
    {
        void OnSelected(bool selected);
        void UpdateLayout();
    }
}
