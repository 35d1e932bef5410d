using RaltaTo.Core;
using RaltaTo.Core.Storage.FileSystemStorage;
using ValraVo.ApplicationInterface;

namespace ValraVo
{
	/// <summary>
	/// The front end's main window, with its pages, menus and loading screen.
	/// </summary>
	public interface IValraVoWindow
	{
		/// <summary>
		/// Brings the page that implements T to the front.
		/// </summary>
		void ShowPage<T>() where T : IPage;
		/// <summary>
		/// The docked content of type T, or default(T) when none is.
		/// </summary>
		T GetBaseDock<T>();
		/// <summary>
		/// Adds the open, save, import and export menu entries of a file system.
		/// </summary>
		void OnAddSavePluginMenuItem(FileSystemPluginBase fileSystem);
		void OnLoadingState(LoadingState state, string what);
	}
}
