using System;
using ValraVo.Misc;
using ValraVo.Storage.FileSystemStorage.BuiltInPlugins;

namespace ValraVo
{
	/// <summary>
	/// The front end as the core sees it: the program that hosts the core, its main window and the
	/// platform's paths and components.
	/// </summary>
	public interface IValraVoApplication
	{
		RaltaToCore Core { get; }
		IValraVoWindow HostWindow { get; }

		/// <summary>
		/// The front end's own application object, cast to the type asked for.
		/// </summary>
		TApp GetNativeApplication<TApp>();
		double GetDPIScale();
		/// <summary>
		/// Full path of a file of the program's own data.
		/// </summary>
		string GetNativePath(string relativePath);
		/// <summary>
		/// Full path of a file in the user's documents of the program.
		/// </summary>
		string GetNativeDocumentPath(string relativePath);
		Version GetVersion();
		string GetProductName();
		/// <summary>
		/// Lets go of the core after it has been disposed.
		/// </summary>
		void Release();
		/// <summary>
		/// Hands the core the platform's web client, OneDrive control and window control factory.
		/// </summary>
		void LoadNessesaryComponents(out Func<IWebClient> createWebClient, out Func<string, string, IOnedriveControl> createControlFunction, out IControlFactory controlFactory);
	}
}
