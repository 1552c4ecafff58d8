using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;
using PWID.Classes;
using PWID.Enumerations;
using PWID.EventArgs;
using PWID.Interfaces;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Drawing;

namespace PWBO.UpdateManager.Classes
{
  public class clsCatalogueItem : PWUtil5.clsPWBase,
                                  IQuaneVelCatalogueNode,
                                  IQuaneVelDescriptor,
                                  IQuaneVelNodePersistentData,
                                  IQuaneVelCatalogueNodeInfo,
                                  IQuaneVelControlInformation
  {
    //########################################################################
    #region Constructor

    /// <summary>
    /// Default constructor
    /// </summary>
    public clsCatalogueItem(clsUpdateInfoItem updateinfoitem, 
                            clsDataItemDtm itemdtm,
                            clsDataItemCatalogueNode itemcataloguenode) 
    {
      m_UpdateInfoItem = updateinfoitem;

      m_ItemDtm = itemdtm;

      m_ItemCatalogueNode = itemcataloguenode;
    }

    #endregion Constructor


    //########################################################################
    #region Public

    /// <summary>
    /// Updateinfo item reference
    /// </summary>
    public clsUpdateInfoItem UpdateInfoItem { get { return m_UpdateInfoItem; } }

    /// <summary>
    /// Info about the node was changed
    /// </summary>
    public bool Changed  { get { return false; } }

    public event EventHandler<QuaneVelEventBaseArgs> ChangedEvent;

    /// <summary>
    /// Descriptor from the device
    /// </summary>
    public string Description { get { return m_ItemCatalogueNode.Description; } }

    /// <summary>
    /// Device bitmap
    /// </summary>
    public Bitmap DeviceBitmap { get { return m_ItemCatalogueNode.DeviceBitmap; } }

    /// <summary>
    /// ID from the Device
    /// </summary>
    public IQuaneVelDescriptor DeviceObject { get { return m_UpdateInfoItem.UpdateManager; } }

    /// <summary>
    /// ID from the DeviceType (DTM)
    /// </summary>
    public string DeviceTypeId { get { return m_ItemCatalogueNode.DeviceTypeId; } }

    /// <summary>
    /// ID from the DeviceType (DTM)
    /// </summary>
    public string FDTDeviceType { get { return null; } }

    /// <summary>
    /// Version from the DeviceType (DTM)
    /// </summary>
    public string DeviceTypeVersion { get { return m_ItemCatalogueNode.DeviceTypeVersion; } }

    /// <summary>
    /// Date from the DeviceType (DTM)
    /// </summary>
    public string DeviceTypeVersionDate { get { return m_ItemCatalogueNode.DeviceTypeVersionDate; } }

    /// <summary>
    /// Version of The DTM
    /// </summary>
    public string DTMVersion { get { return m_ItemCatalogueNode.DTMVersion; } }

    /// <summary>
    /// Date of The DTM
    /// </summary>
    public string DTMVersionDate { get { return m_ItemCatalogueNode.DTMVersionDate; } }

    /// <summary>
    /// ID of The DTM
    /// </summary>
    public string DTMId { get { return m_ItemCatalogueNode.DTMId; } }

    /// <summary>
    /// Device group
    /// </summary>
    public string Group { get { return m_ItemCatalogueNode.Group; } }

    /// <summary>
    /// Icon from the Device
    /// </summary>
    public Icon Icon
    {
      get
      {
        // The icon is built once and cached; the lock keeps two concurrent callers from each
        // composing a bitmap and icon handle.
        lock (m_LockObject)
        {
          if (m_Icon == null)
          {
            // Fixed 32x32 canvas: the device icon is drawn at 32x32 and the update overlay is
            // scaled over the same rectangle, so the overlay always sits on top of the full icon.
            Bitmap bmpIcon = new Bitmap(32, 32);

            using (Graphics gc = Graphics.FromImage(bmpIcon))
            {
              //----------
              using (Icon deviceicon = new Icon(m_ItemCatalogueNode.Icon, 32, 32))
              {
                gc.DrawIcon(deviceicon, new Rectangle(0, 0, 32, 32));
              }
              // The overlay must be drawn after the device icon, otherwise the device icon would
              // cover it.
              gc.DrawImage(Properties.Resources.UPMGN_OVERLAY_32x32, new Rectangle(0, 0, 32, 32));
              gc.Save();

              //------------
              m_Icon = Icon.FromHandle(bmpIcon.GetHicon());
            }
            // The icon handle is a copy, so the bitmap is no longer needed.
            bmpIcon.Dispose();
          }
          // The same Icon instance is returned on every later call, so callers should not dispose
          // it.
          return m_Icon;
        }
      }
    }

    /// <summary>
    /// Name from the Device
    /// </summary>
    public string Name { get { return m_ItemCatalogueNode.Name; } }

    /// <summary>
    /// Flag to Check whether this node is a privat one or not
    /// </summary>
    public bool PrivateNode { get { return false; } }

    /// <summary>
    /// ProgId of the Device
    /// </summary>
    public string ProgId { get { return m_ItemCatalogueNode.ProgId; } }

    ///<summary>
    /// Path where the device is installed
    ///</summary>
    public string DtmRootPath { get { return m_ItemCatalogueNode.DtmRootPath; } }

    /// <summary>
    /// Get list of required protocols
    /// </summary>
    public ReadOnlyCollection<QuaneVelProtocol> RequiredProtocols
    {
      get
      {
        ReadOnlyCollection<QuaneVelProtocol> roccRet = null;

        lock (m_LockObject)
        {
          List<QuaneVelProtocol> listProtocols = new List<QuaneVelProtocol>();

          // A new list is built on every call, so each caller gets its own read-only snapshot;
          // changes in the catalogue node show up on the next read.
          foreach (clsDataItemRequiredProtocol itemProtocol in m_ItemCatalogueNode.GetItems<clsDataItemRequiredProtocol>())
          {
            listProtocols.Add(new QuaneVelProtocol(itemProtocol.Id, itemProtocol.Name));
          }

          // AsReadOnly wraps the list without copying it, but the list is local and never escapes
          // except through the wrapper, so callers cannot change it.
          roccRet = listProtocols.AsReadOnly();
        }
        return roccRet;
      }
    }

    public System.IAsyncResult BeginSetVisible(string invokeid, bool visible, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    public bool EndSetVisible(System.IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    public event EventHandler<QuaneVelEventActionBaseArgs> SetVisibleEvent;

    /// <summary>
    /// Device SpecVersion
    /// </summary>
    public string SpecVersion { get { return m_ItemCatalogueNode.SpecVersion; } }

    /// <summary>
    /// Get list of supported protocols
    /// </summary>
    public ReadOnlyCollection<QuaneVelProtocol> SupportedProtocols
    {
      get
      {
        ReadOnlyCollection<QuaneVelProtocol> roccRet = null;

        lock (m_LockObject)
        {
          List<QuaneVelProtocol> listProtocols = new List<QuaneVelProtocol>();

          // Same snapshot pattern as RequiredProtocols, but reading the supported protocol items
          // of the node.
          foreach (clsDataItemSupportedProtocol itemProtocol in m_ItemCatalogueNode.GetItems<clsDataItemSupportedProtocol>())
          {
            listProtocols.Add(new QuaneVelProtocol(itemProtocol.Id, itemProtocol.Name));
          }

          roccRet = listProtocols.AsReadOnly();
        }
        return roccRet;
      }
    }

    /// <summary>
    /// Check if a specific use case is supported
    /// </summary>
    /// <param name="usecase"></param>
    /// <returns></returns>
    public bool UseCaseSupported(QuaneVelEnumDeviceUseCase usecase)
    {
      return false;
    }

    /// <summary>
    /// Vendor from the DeviceType 
    /// </summary>
    public string Vendor { get { return m_ItemCatalogueNode.Vendor; } }

    /// <summary>
    /// Flag to Check whether this node is visible or not
    /// </summary>
    public bool Visible { get { return true; } }

    public event EventHandler<QuaneVelEventBaseArgs> VisibleEvent;

    public System.IAsyncResult BeginGetPersistentData(string invokeid, IQuaneVelDescriptor Descriptor, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    public string EndGetPersistentData(System.IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    public event EventHandler<QuaneVelEventActionPersistentDataArgs> GetPersistentDataEvent;

    /// <summary>
    /// BeginSetPersistentData
    /// </summary>
    /// <param name="invokeid"></param>
    /// <param name="data"></param>
    /// <param name="callback"></param>
    /// <param name="state"></param>
    /// <returns></returns>
    public IAsyncResult BeginSetPersistentData(String invokeid, IQuaneVelDescriptor Descriptor, String data, AsyncCallback callback, Object state)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// EndSetPersistentData
    /// </summary>
    /// <param name="asyncResult"></param>
    /// <returns></returns>
    public bool EndSetPersistentData(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    /// <summary>
    /// Event is riased when data are set
    /// </summary>
    public event EventHandler<QuaneVelEventActionBaseArgs> SetPersistentDataEvent;

    /// <summary>
    /// ClassificationDomain of the DeviceType
    /// </summary>
    public string ClassificationDomain
    {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Classifications of the DeviceType
    /// </summary>
    public ReadOnlyCollection<QuaneVelClassification> Classifications
    {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Returns the current formt for process data
    /// </summary>
    public QuaneVelDatasetFormat CurrentDatasetFormat
    {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// List of dataset formats
    /// </summary>
    public ReadOnlyCollection<QuaneVelDatasetFormat> DataSetFormats
    {
      get { throw new NotSupportedException(); }
    }

    /// <summary>
    /// Available device variants
    /// </summary>
    public ReadOnlyCollection<QuaneVelDeviceVariant> DeviceVariants
    {
      get { throw new NotSupportedException(); }
    }

    public ReadOnlyCollection<QuaneVelDocument> Documents
    {
      get { throw new NotSupportedException(); }
    }

    #endregion Public


    //########################################################################
    #region Private / Protected / Internal
    #region Member IQuaneVelCatalogueNode

    /// <summary>
    /// ProcessAction: GetIdentificationInformation
    /// </summary>
    /// <param name="state"></param>
    private void ActionGetIdentificationInformation(Object state)
    {
      PWUtil5.AsyncResult<Object> AsyncResult = null;
      try
      {
        PWUtil5.PWDebug.TraceIn();

        PWUtil5.ActionParameterResult1<string> param = (PWUtil5.ActionParameterResult1<string>)state;

        AsyncResult = (PWUtil5.AsyncResult<Object>)param.AsyncResult;

        Exception exError = null;

        Object objproc = null;

        Boolean blnUseCaseSupported = false;

        // --------------------------------------
        try
        {
          // Every device type information item is checked; if several match the protocol, the last
          // one wins. If none matches, the result stays null and no error is reported.
          foreach(clsDataItemDeviceTypeInformation itemDeviceTypeInformation in m_ItemCatalogueNode.GetItems<clsDataItemDeviceTypeInformation>())
          {
            // The protocol id is compared with ordinal string equality, so case and spelling must
            // match the stored ProtocolId exactly.
            if(itemDeviceTypeInformation.ProtocolId==param.Result1)
            {
              objproc = itemDeviceTypeInformation.GetData();
            }
          }
        }
        catch (Exception excp)
        {
          exError = excp;
        }

        // ---------------------------------------
        EventHandler<PWID.EventArgs.QuaneVelEventActionIdentificationInformationArgs> evtGetIdentificationInformationEvent = m_GetIdentificationInformationEvent;
        if (evtGetIdentificationInformationEvent != null)
        {
          // The event is raised before the async result completes, so subscribers see the data
          // before the End call can return it. The use-case flag is always passed as false.
          evtGetIdentificationInformationEvent(
            this,
            new PWID.EventArgs.QuaneVelEventActionIdentificationInformationArgs(param.InvokeId,
                                                                                blnUseCaseSupported,
                                                                                exError,
                                                                                objproc));
        }

        // ---------------------------------------
        if (exError != null)
        {
          // On failure the exception is handed to the async result so that
          // EndGetIdentificationInformation can surface it to the caller.
          AsyncResult.SetAsCompleted(exError, false);
        }
        else
        {
          AsyncResult.SetAsCompleted(objproc, false);
        }

        PWUtil5.PWDebug.TraceOut();
      }
      catch (Exception excp)
      {
        // Outer catch: this runs as a started action, so an exception here, such as one thrown by
        // an event subscriber, is shown by the debug helper and ends the call with that exception.
        PWUtil5.PWDebug.ShowException(excp);
        if (AsyncResult != null && !AsyncResult.IsCompleted)
        {
          AsyncResult.SetAsCompleted(excp, false);
        }
      }
    }

    /// <summary>
    /// BeginGetIdentificationInformation
    /// </summary>
    /// <param name="invokeid"></param>
    /// <param name="protocolid"></param>
    /// <param name="callback"></param>
    /// <param name="state"></param>
    /// <returns></returns>
    public System.IAsyncResult BeginGetIdentificationInformation(string invokeid, string protocolid, AsyncCallback callback, object state)
    {
      // The protocol id travels as Result1 of the action parameter and is read back by
      // ActionGetIdentificationInformation; the async result type must be Object to match the cast
      // there and EndAction<Object>.
      return PWUtil5.AsyncResultFactory.StartAction(new PWUtil5.ActionParameterResult1<string>(new PWUtil5.AsyncResult<Object>(callback, state), invokeid, protocolid), ActionGetIdentificationInformation);
    }

    /// <summary>
    /// EndGetIdentificationInformation
    /// </summary>
    /// <param name="asyncResult"></param>
    /// <returns></returns>
    public object EndGetIdentificationInformation(IAsyncResult asyncResult)
    {
      // The type argument must match the AsyncResult<Object> created in
      // BeginGetIdentificationInformation.
      return PWUtil5.AsyncResultFactory.EndAction<Object>(asyncResult);
    }

    /// <summary>
    /// GetidentificationInformationEvent
    /// </summary>
    public event EventHandler<PWID.EventArgs.QuaneVelEventActionIdentificationInformationArgs> GetIdentificationInformationEvent
    {
      add
      {
        // Explicit add and remove take the shared lock so subscriptions cannot race with each
        // other.
        lock (m_LockObject)
        {
          m_GetIdentificationInformationEvent += value;
        }
      }
      remove
      {
        lock (m_LockObject)
        {
          m_GetIdentificationInformationEvent -= value;
        }
      }
    }

    /// <summary>
    /// Get list of supported scan protocols
    /// </summary>
    public ReadOnlyCollection<QuaneVelProtocol> SupportedScanProtocols
    {
      get
      {
        return null;
      }
    }
    #endregion

    #region Member IQuaneVelControlInformation
    /// <summary>
    /// ProcessAction: GetUserInterfaceInfo
    /// </summary>
    /// <param name="state"></param>
    private void ActionGetUserInterfaceInfo(Object state)
    {
      try
      {
        PWUtil5.PWDebug.TraceIn();

        PWUtil5.ActionParameterResult2<PWID.Enumerations.QuaneVelEnumUserinterfaceType, string> param = (PWUtil5.ActionParameterResult2<PWID.Enumerations.QuaneVelEnumUserinterfaceType, string>)state;

        PWUtil5.AsyncResult<PWID.Classes.QuaneVelUserInterfaceInformation> AsyncResult = (PWUtil5.AsyncResult<PWID.Classes.QuaneVelUserInterfaceInformation>)param.AsyncResult;

        Exception exError = null;

        PWID.Classes.QuaneVelUserInterfaceInformation objuii = null;

        try
        {
          // Only the about screen of a catalogue node has a control. Every other interface type
          // completes successfully with a null result rather than an error.
          switch (param.Result1)
          {
            case PWID.Enumerations.QuaneVelEnumUserinterfaceType.AboutScreenCatalogueNode:
              // The control is named by its full type name as a string, so renaming or moving
              // ctrlAboutCatalogueNode requires changing this text too.
              objuii = new PWID.Classes.QuaneVelUserInterfaceInformation("PWBO.UpdateManager.Controls.ctrlAboutCatalogueNode");
              break;
            default:
              break;
          }
        }
        catch (Exception exc)
        {
          exError = exc;
        }

        if (exError != null)
        {
          AsyncResult.SetAsCompleted(exError, false);
        }
        else
        {
          AsyncResult.SetAsCompleted(objuii, false);
        }

        PWUtil5.PWDebug.TraceOut();
      }
      catch (Exception excp)
      {
        PWUtil5.PWDebug.ShowException(excp);
      }
    }

    /// <summary>
    /// BeginGetUserInterface
    /// </summary>
    /// <param name="typ"></param>
    /// <param name="typinfo"></param>
    /// <param name="callback"></param>
    /// <param name="state"></param>
    /// <returns></returns>
    IAsyncResult PWID.Interfaces.IQuaneVelControlInformation.BeginGetUserInterfaceInfo(PWID.Enumerations.QuaneVelEnumUserinterfaceType typ, string typinfo, AsyncCallback callback, object state)
    {
      // The invoke id is passed as an empty string because this interface method receives none.
      // The async result type must match the cast in ActionGetUserInterfaceInfo.
      return PWUtil5.AsyncResultFactory.StartAction(new PWUtil5.ActionParameterResult2<PWID.Enumerations.QuaneVelEnumUserinterfaceType, string>(new PWUtil5.AsyncResult<PWID.Classes.QuaneVelUserInterfaceInformation>(callback, state), "", typ, typinfo), ActionGetUserInterfaceInfo);
    }

    /// <summary>
    /// EndGetUserInterface
    /// </summary>
    /// <param name="asyncResult"></param>
    /// <returns></returns>
    PWID.Classes.QuaneVelUserInterfaceInformation PWID.Interfaces.IQuaneVelControlInformation.EndGetUserInterfaceInfo(IAsyncResult asyncResult)
    {
      return PWUtil5.AsyncResultFactory.EndAction<PWID.Classes.QuaneVelUserInterfaceInformation>(asyncResult);
    }
    #endregion
    #region Member IQuaneVelDescriptor

    /// <summary>
    /// Set ObjectTyp to deliver the property DeviceObject in the AboutNodeScreen always object type device
    /// </summary>
    protected override PWID.Enumerations.QuaneVelEnumObjectTyp IQuaneVelDescriptor_ObjectTyp
    {
      get
      {
        // Always reports Device, whatever the node holds, so the about screen treats DeviceObject
        // as a device.
        return PWID.Enumerations.QuaneVelEnumObjectTyp.Device;
      }
    }

    #endregion
    #region Fields

    /// <summary>
    /// Object for locking
    /// </summary>
    private Object m_LockObject = new Object();

    /// <summary>
    /// Assigned in the constructor but not read by any member of this class.
    /// </summary>
    private clsDataItemDtm m_ItemDtm;

    private clsDataItemCatalogueNode m_ItemCatalogueNode;
    
    private clsUpdateInfoItem m_UpdateInfoItem;

    /// <summary>
    /// Neither protocol list field is used; both protocol properties build a fresh list on every
    /// read.
    /// </summary>
    private List<QuaneVelProtocol> m_RequiredProtocolList;

    private List<QuaneVelProtocol> m_SupportedProtocolList;

    private Icon m_Icon;

    EventHandler<PWID.EventArgs.QuaneVelEventActionIdentificationInformationArgs> m_GetIdentificationInformationEvent;

    #endregion Fields
    #endregion Private / Protected / Internal
  }
}
