// Stand-in for the frame's interface library (PWID): the event arguments that the update manager raises or receives.
using System;

namespace PWID.EventArgs
{
  public class QuaneVelEventBaseArgs : System.EventArgs { }

  public class QuaneVelEventActionBaseArgs : QuaneVelEventBaseArgs { }

  public class QuaneVelEventActionPersistentDataArgs : QuaneVelEventActionBaseArgs { }

  public class QuaneVelEventProjectNodeArgs : QuaneVelEventBaseArgs { }

  public class QuaneVelEventActionMoveProjectNodeArgs : QuaneVelEventActionBaseArgs { }

  public class QuaneVelEventActionIdentificationInformationArgs : QuaneVelEventActionBaseArgs
  {
    public QuaneVelEventActionIdentificationInformationArgs(string invokeid, bool usecasesupported, Exception error, object data)
    {
      InvokeId = invokeid;
      UseCaseSupported = usecasesupported;
      Error = error;
      Data = data;
    }

    public string InvokeId { get; private set; }

    public bool UseCaseSupported { get; private set; }

    public Exception Error { get; private set; }

    public object Data { get; private set; }
  }
}

namespace PWID.EventArgs.Tags
{
  /// <summary>Hands the progress window to the handler that runs inside it.</summary>
  public class QuaneVelEventWindowArgs : System.EventArgs
  {
    public QuaneVelEventWindowArgs(object window)
    {
      Window = window;
    }

    public object Window { get; private set; }
  }
}
