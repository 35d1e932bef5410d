/*
 * Exposes an enum-typed EnumParameter as a module input parameter. The constructor gives it an
 * integer range from 0 to one less than the enum's index count. Each raw value change is forwarded
 * to the wrapped EnumParameter as an int, and EnumValue then reads it from there.
 */
using SoundEngine3.DspPlugins.Meta;
using SharpDepend;
using SoundEngine3;

namespace ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine // ValraVo.DspPlugins.Synthesizers.Nodesizer.Engine
{
  public class InputModuleEnumParameter<TEnum> : InputModuleParameter
    where TEnum : struct
  {
    EnumParameter<TEnum> mEnumParameter;

    public InputModuleEnumParameter(BaseModule module, string inputName, double initValue, IOType type)
      : base(module, inputName, initValue, type)
    {
      mEnumParameter = new EnumParameter<TEnum>(module);

      uint[] indices = mEnumParameter.GetIndices();

      // Setup itself
      MinValue = 0;
      MaxValue = indices.Length - 1;
      IsInteger = true;

      OnValueChanged += InputModuleEnumParameter_OnValueChanged;
    }

    void InputModuleEnumParameter_OnValueChanged(ParameterProperties obj)
    {
      // The cast truncates toward zero, so a raw value of 1.9 selects index 1.
      mEnumParameter.RawValue = (int)obj.RawValue;
    }

    public TEnum EnumValue
    {
      get
      {
        return mEnumParameter.EnumValue;
      }
      set
      {
        mEnumParameter.EnumValue = value;
      }
    }
  }
}
