/// <summary>
/// Carries one public object in its result field, which the constructor leaves null.
/// </summary>
public class EvalHelper
{
  public object result;

  public EvalHelper()
  {

  }
}
