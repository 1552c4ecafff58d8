// Stand-in for the frame's interface library (PWID): the enumerations that the update manager names.
namespace PWID.Enumerations
{
  public enum QuaneVelEnumUpdateInfoDownloadState { eNone, eDownloading, ePaused, eReady }

  public enum QuaneVelEnumUpdateInfoInstallState { NotInstalled, UpdateAvailable, Installed }

  public enum QuaneVelEnumUpdateInfoType { Undefined, Dtms }

  public enum QuaneVelEnumMessageTypes { WARNING }

  public enum QuaneVelEnumUserinterfaceType { UpdateManager, AboutScreenCatalogueNode }

  public enum QuaneVelEnumObjectTyp { Undefined, Device }

  public enum QuaneVelEnumDeviceUseCase { }
}
