/*
 * Attribute that stores a module Type, marking which module a UI class presents.
 */
using System;

namespace DefaultDspPlugins.UI.Common.Modulizer.Engine.GUI
{
	public class ModuleUIAttribute : Attribute
	{
		public Type ModuleType { get; private set; }
		public ModuleUIAttribute(Type moduleType)
		{
			ModuleType = moduleType;
		}
	}
}
