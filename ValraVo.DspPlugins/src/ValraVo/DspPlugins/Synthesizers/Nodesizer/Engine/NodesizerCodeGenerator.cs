/*
 * GenerateCode returns null for every module passed in, and the class holds no state.
 */
using SoundEngine3.Internal;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using SoundEngine3.DspPlugins.Meta;
using SharpDepend;
using SharpDepend.Classes;
using SoundEngine3;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
  class NodesizerCodeGenerator
  {
    public string GenerateCode(BaseModule module)
    {
      return null;
    }
  }
}
