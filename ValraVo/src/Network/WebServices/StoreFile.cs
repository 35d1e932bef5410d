/*
 * Holds the data for one file listed under a store product; Parse fills only FilePath and
 * Download.
 */
namespace ValraVo.Network.WebServices
{
    public class StoreFile
    {
        public int Id { get; set; }
        public string FilePath { get; set; }
        public string Download { get; set; }

        public override string ToString()
        {
            return FilePath;
        }
    }
}
