/*
 * Binds a parameter to its module and registers it with the module manager's DSP owner.
 * ShouldRender hides the parameter only when it is internally visible and its module is a top
 * module that is not rendered in the track area.
 */
using SoundEngine3.DspPlugins.Meta;
using ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine;
using SharpDepend;
using SharpDepend.Classes;
namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
  public class ModuleParameter : ParameterPropertiesDirect
  {
    public bool InternallyVisible { get; set; }

    public BaseModule Module { get; private set; }

    public bool ShouldRender
    {
      get
      {
        bool isTop = Module.IsTopModule();
        bool renderInTrackArea = Module._IsRenderInTrackArea;

        if(!InternallyVisible)
        {
          return true;
        }

        if(isTop && !renderInTrackArea)
        {
          return false;
        }

        return true;
      }
    }

    public ModuleParameter(BaseModule module) : base(module.Manager.DspOwner)
    {
      Module = module;
    }

    public ModuleParameter(double min, double max, double init, BaseModule module)
      : base(module.Manager.DspOwner)
    {
      Module = module;
      MinValue = min;
      MaxValue = max;
      // Assigned after MinValue and MaxValue, so the range is already in place when the initial
      // value is set.
      RawValue = init;
    }
  }
}
