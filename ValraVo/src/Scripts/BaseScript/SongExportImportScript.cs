/*
 * Declares an empty class with a parameterless constructor and no state.
 */
using RaltaTo.Core.Album;
using RaltaTo.Core.Formats;
namespace ValraVo.Scripts.BaseScript
{
    class SongExportImportScript
    {
        public SongExportImportScript()
        {
        }
    }
}
