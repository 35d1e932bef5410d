/*
 * Pairs a display text with any tag object as a small value type.
 */
namespace RaltaTo.Wrappers.Elements
{
    struct CommandStore
    {
        public string Text;
        public object Tag;

        public CommandStore(string text, object tag)
        {
            Text = text;
            Tag = tag;
        }
    }
}
