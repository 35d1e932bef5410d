// Stand-in for Android.Content.Intent (Mono.Android): the result data an activity gets back.
namespace Android.Content
{
    public class Intent : Java.Lang.Object
    {
    }
}
