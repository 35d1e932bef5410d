/*
 * Script metadata window that is told when the icon, version, name and menu path are set, and
 * whether a given version part succeeded.
 */
using System;
using RaltaTo.Core.Utils;
using SharpDepend.Datatypes;

namespace ValraVo.WindowsManager.Windows
{
	public interface IScriptMetaProperties
		: IWindowContent
		, IViewer<ScriptMetaPropertiesController>
	{
		void OnIconSet(Texture image);
		void OnVersionSet(Version version);
		void OnScriptNameSet(String name);
		void OnScriptMenuPathSet(String path);
		void OnVersionSuccess(bool success, VersionPart verionPart);
	}
}
