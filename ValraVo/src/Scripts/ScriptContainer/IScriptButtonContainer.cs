/*
 * Titled container that adds script buttons by path, image and script, and removes them by script.
 */
using System;
using SharpDepend.Datatypes;

namespace ValraVo.Scripts.ScriptContainer
{
    public interface IScriptButtonContainer
    {
        String Title { get; set; }
        void AddScriptButton(String path, Texture image, Script script);
        void RemoveScriptButton(Script script);
    }
}
