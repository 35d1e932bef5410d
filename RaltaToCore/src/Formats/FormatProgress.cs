namespace RaltaTo.Core.Formats
{
    /// <summary>
    /// The stage a format reports while it reads or writes, with a line telling what it does.
    /// </summary>
    public class FormatProgress
    {
        public LoadingState State { get; private set; }
        public string What { get; private set; }

        public void SetLoadingState(LoadingState state, string what)
        {
            State = state;
            What = what;
        }
    }
}
