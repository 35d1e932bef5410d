/*
 * Exception whose message puts the given text in quotes and appends "do not exist."
 */
namespace ValraVo
{
  using System;

  public class DoNotExistException : System.Exception
  {
    public DoNotExistException(string message)
      : base("'" + message + "' do not exist.")
    {
    }
  }

}
