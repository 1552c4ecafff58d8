// Stand-in for the frame's interface library (PWID): the exceptions that the update manager throws.
using System;

namespace PWID.Exceptions
{
  public class QuaneVelException : Exception
  {
    public QuaneVelException(string message) : base(message) { }
  }

  public class QuaneVelExceptionUserCancel : QuaneVelException
  {
    public QuaneVelExceptionUserCancel() : base("Cancelled by the user.") { }
  }
}

namespace PWID.Errors
{
  public class QuaneVelExceptionFunctionAlreadyRunning : PWID.Exceptions.QuaneVelException
  {
    public QuaneVelExceptionFunctionAlreadyRunning(string message) : base(message) { }
  }
}
