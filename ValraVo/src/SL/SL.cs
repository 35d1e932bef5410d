/*
 * Defines an empty component class, a key and value pair record, and an equality helper.
 */
using System;

namespace SL
{
  public class PaxComponent
  {
    public PaxComponent()
    {

    }
  }

  public class PaxHashTableRec
  {
    public object key;
    public object value;

    public PaxHashTableRec(object akey, object avalue)
    {
      key = akey;
      value = avalue;
    }
  }

  public class Comp
  {
    /// <summary>
    /// Compares two ints or two strings by value and anything else by reference; a null argument
    /// throws from GetType.
    /// </summary>
    public static bool eq(Object v1, Object v2)
    {
      Type T1 = v1.GetType();
      Type T2 = v2.GetType();

      if (T1 == typeof(int) && T2 == typeof(int))
      {
        return (int)v1 == (int)v2;
      }

      if (T1 == typeof(string) && T2 == typeof(string))
      {
        return (string)v1 == (string)v2;
      }

      else
      {
        return v1 == v2;
      }
    }
  }

}
