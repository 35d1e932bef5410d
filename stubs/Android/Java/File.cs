// Stand-in for Java.IO.File (Mono.Android): a path.
namespace Java.IO
{
    public class File : Java.Lang.Object
    {
        public File(string path)
        {
            AbsolutePath = System.IO.Path.GetFullPath(path);
        }

        public string AbsolutePath { get; private set; }
    }
}
