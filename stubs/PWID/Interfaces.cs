// Stand-in for the frame's interface library (PWID): the interfaces that the update manager implements
// or calls, with the members that it implements explicitly and those that its callers use.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.Threading;
using PWID.Classes;
using PWID.Enumerations;
using PWID.EventArgs;
using PWID.EventArgs.Tags;
using PWID.Interfaces;

namespace PWID
{
  /// <summary>The frame's kernel as a module sees it.</summary>
  public interface IQuaneVelKernel
  {
    IQuaneVelUserInterface UserInterface { get; }
  }
}

namespace PWID.Interfaces
{
  public interface IQuaneVelDescriptor
  {
    string Id { get; }

    QuaneVelEnumObjectTyp ObjectTyp { get; }
  }

  public interface IQuaneVelSystemInformation
  {
    /// <summary>Folder for settings common to all users.</summary>
    string CommonAppSettingsPath { get; }

    /// <summary>Folder of the program.</summary>
    string Path { get; }

    /// <summary>Registry key of the program's settings.</summary>
    string KeySettings { get; }
  }

  public interface IQuaneVelUserInterface
  {
    IQuaneVelSystemInformation SystemInformation { get; }

    IAsyncResult BeginShowMessageBox(string invokeid, object sender, string text, string caption, QuaneVelEnumMessageTypes type);

    void EndShowMessageBox(IAsyncResult asyncResult);

    IAsyncResult BeginShowProgressWindow(string invokeid, object sender, string caption, EventHandler<QuaneVelEventWindowArgs> handler);

    void EndShowProgressWindow(IAsyncResult asyncResult);

    IAsyncResult BeginShowModalWindow(string invokeid, IQuaneVelDescriptor descriptor, QuaneVelEnumUserinterfaceType type, string typeinfo, object data);

    void EndShowModalWindow(IAsyncResult asyncResult);
  }

  /// <summary>A progress window, handed to the handler that runs inside it.</summary>
  public interface IQuaneVelWindow1
  {
    IAsyncResult BeginProgress(float progress, string text);

    CancellationToken ProgressCancellationToken { get; }

    IAsyncResult BeginUnload(string invokeid);
  }

  public interface IQuaneVelUpdateInfo
  {
    string Name { get; }
    string Vendor { get; }
    QuaneVelEnumUpdateInfoType UpdateInfoType { get; }
    string TypeId { get; }
    string InstallVersion { get; }
    DateTime? InstallVersionDate { get; }
    string LocalVersion { get; }
    QuaneVelEnumUpdateInfoInstallState InstallState { get; }
    QuaneVelEnumUpdateInfoDownloadState DownloadState { get; }
    float DownloadProgress { get; }
    string Error { get; }
    DateTime? ErrorDate { get; }
    string VersionDescription { get; }
    string VersionLink { get; }

    event EventHandler<QuaneVelEventBaseArgs> StateProgressChanged;
  }

  public interface IQuaneVelUpdateManager
  {
    ReadOnlyCollection<IQuaneVelUpdateInfo> Collection { get; }
    DateTime? LastUpdate { get; }
    PWID.Details.Interfaces.IQuaneVelCatalogue UpdateCatalogue { get; }

    IQuaneVelUpdateInfo GetUpdateInfo(IQuaneVelDescriptor sourceobject);
    IQuaneVelUpdateInfo GetUpdateInfo(QuaneVelEnumUpdateInfoType infotype, string id);

    IAsyncResult BeginRefresh(bool verbose, AsyncCallback callback, object state);
    bool EndRefresh(IAsyncResult asyncResult);
    IAsyncResult BeginStartResumeDownload(IQuaneVelUpdateInfo package, AsyncCallback callback, object state);
    bool EndStartResumeDownload(IAsyncResult asyncResult);
    IAsyncResult BeginPauseDownload(IQuaneVelUpdateInfo package, AsyncCallback callback, object state);
    bool EndPauseDownload(IAsyncResult asyncResult);
    IAsyncResult BeginDiscardPackageDownload(IQuaneVelUpdateInfo package, AsyncCallback callback, object state);
    bool EndDiscardPackageDownload(IAsyncResult asyncResult);
    IAsyncResult BeginInstall(IQuaneVelUpdateInfo package, AsyncCallback callback, object state);
    void EndInstall(IAsyncResult asyncResult);

    event EventHandler<QuaneVelEventBaseArgs> UpdateInfoChanged;
    event EventHandler<QuaneVelEventBaseArgs> StateProgressChanged;
  }

  public interface IQuaneVelNodePersistentData
  {
    IAsyncResult BeginGetPersistentData(string invokeid, IQuaneVelDescriptor Descriptor, AsyncCallback callback, object state);
    string EndGetPersistentData(IAsyncResult asyncResult);
    event EventHandler<QuaneVelEventActionPersistentDataArgs> GetPersistentDataEvent;
    IAsyncResult BeginSetPersistentData(string invokeid, IQuaneVelDescriptor Descriptor, string data, AsyncCallback callback, object state);
    bool EndSetPersistentData(IAsyncResult asyncResult);
    event EventHandler<QuaneVelEventActionBaseArgs> SetPersistentDataEvent;
  }

  /// <summary>What a catalogue node tells about its device type.</summary>
  public interface IQuaneVelCatalogueNodeInfo
  {
    string Name { get; }
    string Vendor { get; }
    string Group { get; }
    string Description { get; }
    string DTMId { get; }
    string DTMVersion { get; }
    string DTMVersionDate { get; }
    string DeviceTypeId { get; }
    Icon Icon { get; }
    ReadOnlyCollection<QuaneVelProtocol> RequiredProtocols { get; }
    ReadOnlyCollection<QuaneVelProtocol> SupportedProtocols { get; }
  }

  public interface IQuaneVelCatalogueNode : IQuaneVelCatalogueNodeInfo, IQuaneVelDescriptor
  {
    IAsyncResult BeginGetIdentificationInformation(string invokeid, string protocolid, AsyncCallback callback, object state);
    object EndGetIdentificationInformation(IAsyncResult asyncResult);
    event EventHandler<QuaneVelEventActionIdentificationInformationArgs> GetIdentificationInformationEvent;
  }

  public interface IQuaneVelControlInformation
  {
    IAsyncResult BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType typ, string typinfo, AsyncCallback callback, object state);
    QuaneVelUserInterfaceInformation EndGetUserInterfaceInfo(IAsyncResult asyncResult);
  }

  public interface IQuaneVelProjectNode : IQuaneVelDescriptor { }

  public interface IQuaneVelPersistentDataItem { }

  public interface IQuaneVelClipboardNode { }
}

namespace PWID.Details.Interfaces
{
  public interface IQuaneVelCatalogue
  {
    ReadOnlyCollection<IQuaneVelCatalogueNode> Collection { get; }
  }
}

namespace PWID.Intern.Interfaces
{
  /// <summary>A module that the frame loads as a device interface.</summary>
  public interface IQuaneVelDeviceInt
  {
    IAsyncResult BeginCreateNode(IQuaneVelProjectNode parent, IQuaneVelCatalogueNode cataloguenode, bool triggersetdeviceaddress, AsyncCallback callback, object state);
    IQuaneVelProjectNode EndCreateNode(IAsyncResult asyncResult);
    event EventHandler<QuaneVelEventProjectNodeArgs> CreatedNodeEvent;
    bool CatalogueUpdateRequired { get; }
    IAsyncResult BeginCatalogueScanFinished(AsyncCallback callback, object state, bool success);
    void EndCatalogueScanFinished(IAsyncResult asyncResult);
    IAsyncResult BeginCreateCatalogueNodeFromBlob(string data, AsyncCallback callback, object state);
    IQuaneVelCatalogueNode EndCreateCatalogueNodeFromBlob(IAsyncResult asyncResult);
    IAsyncResult BeginCreateNodeFromBlob(IQuaneVelProjectNode parentnode, IQuaneVelPersistentDataItem data, AsyncCallback callback, object state);
    IQuaneVelProjectNode EndCreateNodeFromBlob(IAsyncResult asyncResult);
    IAsyncResult BeginCreateNodeFromClipboard(IQuaneVelProjectNode parentnode, IQuaneVelClipboardNode clipnode, bool rootnode, AsyncCallback callback, object state);
    IQuaneVelProjectNode EndCreateNodeFromClipboard(IAsyncResult asyncResult);
    IAsyncResult BeginCreatePersistentObjectFromPW4Data(IQuaneVelPersistentDataItem dataitem, string id, string parentid, string parentdtmid, string parentchannelname, ReadOnlyCollection<string> childrendtmids, string data, AsyncCallback callback, object state);
    bool EndCreatePersistentObjectFromPW4Data(IAsyncResult asyncResult);
    event EventHandler<QuaneVelEventProjectNodeArgs> DeletedNodeEvent;
    IAsyncResult BeginDeleteNode(IQuaneVelProjectNode node, bool deletepermanent, AsyncCallback callback, object state);
    bool EndDeleteNode(IAsyncResult asyncResult);
    IAsyncResult BeginDestroyProject(bool force, AsyncCallback callback, object state);
    bool EndDestroyProject(IAsyncResult asyncResult);
    IAsyncResult BeginExchangeProjectNode(IQuaneVelProjectNode prjnod, IQuaneVelCatalogueNode cataloguenod, AsyncCallback callback, object state);
    IQuaneVelProjectNode EndExchangeProjectNode(IAsyncResult asyncResult);
    IAsyncResult BeginGetCatalogueNodes(CancellationToken canceltoken, AsyncCallback callback, object state);
    ReadOnlyCollection<IQuaneVelCatalogueNode> EndGetCatalogueNodes(IAsyncResult asyncResult);
    IAsyncResult BeginInitialise(PWID.IQuaneVelKernel kernel, AsyncCallback callback, object state);
    bool EndInitialise(IAsyncResult asyncResult);
    int Language { get; }
    IAsyncResult BeginMoveNode(IQuaneVelProjectNode node, IQuaneVelProjectNode newparentnode, AsyncCallback callback, object state);
    bool EndMoveNode(IAsyncResult asyncResult);
    event EventHandler<QuaneVelEventActionMoveProjectNodeArgs> MovedNodeEvent;
    IAsyncResult BeginRegisterType(Type type, AsyncCallback callback, object state);
    bool EndRegisterType(IAsyncResult asyncResult);
    IAsyncResult BeginSetLanguage(int languageid, AsyncCallback callback, object state);
    bool EndSetLanguage(IAsyncResult asyncResult);
    IAsyncResult BeginTerminate(AsyncCallback callback, object state);
    void EndTerminate(IAsyncResult asyncResult);
  }
}
