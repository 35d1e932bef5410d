// Stand-in for Java.Lang.Object (Mono.Android): the base of the Java-side objects that
// Context.GetSystemService hands out.
namespace Java.Lang
{
    public class Object
    {
    }
}
