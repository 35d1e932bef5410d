namespace RaltaTo.Core
{
    /// <summary>
    /// Stage reported through FormatProgress.SetLoadingState.
    /// </summary>
    public enum LoadingState
    {
        Loading,
        Exporting,
        Finished
    }
}
