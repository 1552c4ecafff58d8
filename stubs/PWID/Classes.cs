// Stand-in for the frame's interface library (PWID): the small data classes that the update manager uses.
namespace PWID.Classes
{
  public class QuaneVelProtocol
  {
    public QuaneVelProtocol(string id, string name)
    {
      Id = id;
      Name = name;
    }

    public string Id { get; private set; }

    public string Name { get; private set; }
  }

  /// <summary>Names the control type that shows a user interface.</summary>
  public class QuaneVelUserInterfaceInformation
  {
    public QuaneVelUserInterfaceInformation(string typename)
    {
      TypeName = typename;
    }

    public string TypeName { get; private set; }
  }

  public class QuaneVelClassification { }

  public class QuaneVelDatasetFormat { }

  public class QuaneVelDeviceVariant { }

  public class QuaneVelDocument { }
}
