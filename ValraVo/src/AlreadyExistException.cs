/*
 * Exception whose message puts the given text in quotes and appends "already exist."
 */
namespace ValraVo
{
  using System;

  public class AlreadyExistException : System.Exception
  {
    public AlreadyExistException(string message)
      : base("'" + message + "' already exist.")
    {
    }
  }
}
