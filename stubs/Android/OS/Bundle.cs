// Stand-in for Android.OS.Bundle (Mono.Android): the saved state handed to OnCreate (none here).
namespace Android.OS
{
    public sealed class Bundle
    {
    }
}
