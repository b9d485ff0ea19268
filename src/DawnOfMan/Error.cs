/*
 * Exception whose constructor also passes its message to ErrorManager.setError.
 */
using System;
using MeldeMex;

namespace DawnOfMan
{
  class Error : Exception
  {
    public Error(string message) : base(message)
    {
      ErrorManager.setError(message);
    }
  }
}
