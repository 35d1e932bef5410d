namespace ValraVo.ApplicationInterface
{
	/// <summary>
	/// Host view of the library: a tree of file items; a null parent item means the root.
	/// </summary>
	public interface ILibraryInterface : IPage
	{
		void OnAddItem(FileItem file, FileItem inItem);
		void OnUpdateItem(FileItem file);
		void OnRemoveItem(FileItem file, FileItem fromItem);
		void OnItemExpandedChanged(FileItem file, bool expanded);
		void OnDownloadingDescriptions(string descriptions);
	}
}
