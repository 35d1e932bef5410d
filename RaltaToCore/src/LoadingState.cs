namespace RaltaTo.Core
{
    /// <summary>
    /// Stage reported through FormatProgress.SetLoadingState, and the core's loading state: the
    /// controller starts a load or save with None and ends it with Loaded.
    /// </summary>
    public enum LoadingState
    {
        Loading,
        Exporting,
        Finished,
        None = Loading,
        Loaded = Finished,
        Ready = Finished
    }
}
