/*
 * Loads plugins from a folder under the current directory. Each DLL there is loaded, and one
 * instance is created, through its parameterless constructor, for every exported non-abstract
 * subclass of TPlugin. Files are visited in reverse of GetFiles order, and a type already added is
 * skipped.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace PrireNex_3_WindowsDesktop.Classes
{
  static class PluginLoader
  {
    public static IEnumerable<TPlugin> LoadPlugins<TPlugin>(string path)
    {
      var pluginTable = new Dictionary<Type, TPlugin>(); ;

      var directory = Environment.CurrentDirectory + "\\" + path;
      var files = Directory.GetFiles(directory);
      Array.Reverse(files);

      foreach (var file in files)
      {
        if (file.ToLower().EndsWith(".dll") == false) { continue; }

        try
        {
          var pluginAssembley = Assembly.LoadFile(file);

          foreach (var type in pluginAssembley.GetExportedTypes())
          {
            // IsSubclassOf is false for TPlugin itself and for classes that only implement an
            // interface.
            if (type.IsSubclassOf(typeof(TPlugin)) == false)
            {
              continue;
            }

            if (pluginTable.ContainsKey(type) == true) { continue; }
            if (type.IsAbstract == true) { continue; }

            // Any load or construction error skips the rest of that file.
            pluginTable.Add(type, (TPlugin)Activator.CreateInstance(type));
          }
        }
        catch (Exception) { continue; }
      }

      return pluginTable.Values;
    }
  }
}
