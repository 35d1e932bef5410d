/*
 * Archive page that tracks album solutions and their files. It is told when solutions or items are
 * added, removed or updated, and when a song is selected.
 */
using RaltaTo.Core.Album;
using ValraVo.ApplicationInterface;
using ValraVo.PageControls;

namespace ValraVo.ApplicationInterface
{
	public interface ISolutionsArchiveInterface : IPage
	{
		void OnAddSolution(AlbumSolutionFile album);
		void OnRemoveSolution(AlbumSolutionFile solution);
		void OnAddItem(AlbumSolutionFile inAlbum, SolutionFile file);
		void OnRemoveItem(AlbumSolutionFile fromAlbum, SolutionFile file);
		void OnUpdateItem(SolutionFile item);
		void OnSelectSong(Song song);
	}
}
