/*
 * Presents one update from the server list through IQuaneVelUpdateInfo, joining the server's
 * download description with the local install item that records download state in the cache. The
 * constructor works out the local version and loads or creates the local item's .pwupd
 * description. Version, name and vendor come from the server side, while state, progress and
 * errors come from the local side. clsDownloader and clsInstaller share the local item and report
 * changes through TriggerStateProgressChange, which notifies this item's subscribers and the
 * update manager.
 */
using System;
using System.Linq;
using System.IO;
using System.Collections.Generic;
using System.Collections.ObjectModel;

using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;
using PWBO.UpdateManager.Serializer.Classes.Data.DataFile;

using PWUtil5;
using PWID.Interfaces;
using PWID.Enumerations;
using PWID.Exceptions;

namespace PWBO.UpdateManager.Classes
{
  public class clsUpdateInfoItem : clsPWBase, IQuaneVelUpdateInfo
  {

    List<clsUpdateInfoItem> m_Collection = new List<clsUpdateInfoItem>();
    private object m_LockObject = new object();

    private string m_LocalVersion = "-/-";
    private clsDataItemDownloadItem m_DownloadItem;
    private clsDataItemLocalInstallItem m_LocalInstallItem;
    
    private EventHandler<PWID.EventArgs.QuaneVelEventBaseArgs> m_StateProgressChanged;

    /// <summary>
    /// Null until InstallState first computes it; the value is then kept for the item's lifetime.
    /// </summary>
    private QuaneVelEnumUpdateInfoInstallState? m_InstallState = null;


    public clsUpdateInfoItem(clsPWUpdateManager updatemanager, clsDataItemDownloadItem datadesc)
    {
      this.UpdateManager = updatemanager;
      m_DownloadItem = datadesc;
      m_LocalVersion = clsDataItemVersion.GetLocalVersionInfo(updatemanager.PWBO, m_DownloadItem.InstallItem.Version);

      InitializeLocalInstallItem();
    }


    /// <summary>
    /// Does nothing once a local item is loaded. The file id is created once and written back to
    /// the server file, so later runs find the same .pwupd and .tmp names.
    /// </summary>
    public void InitializeLocalInstallItem()
    {
      #region Initialize local install item

      if (m_LocalInstallItem == null)
      {
        if (m_DownloadItem.LocalFileId == null)
        {
          m_DownloadItem.LocalFileId = Guid.NewGuid().ToString();
          this.UpdateManager.SaveServerFile();
        }

        string localfiledescription = Path.Combine(this.UpdateManager.LocalCachePath, m_DownloadItem.LocalFileId + ".pwupd");

        clsDataFileLocalInstallItem localfile = null;
        if (File.Exists(localfiledescription))
        {
          try
          {
            localfile = clsDataFileLocalInstallItem.FactoryLoadFromFile<clsDataFileLocalInstallItem>(localfiledescription);
            m_LocalInstallItem = localfile.GetItem<clsDataItemLocalInstallItem>(true);
          }
          catch (Exception ex)
          {
            // A description that cannot be read is logged, and the code below builds a new one.
            PWDebug.ShowException(ex);
          }
        }

        // A missing or unreadable description gives a new item with the download's id and caption,
        // which is saved at once.
        if (m_LocalInstallItem == null)
        {
          localfile = new clsDataFileLocalInstallItem();
          localfile.Filename = m_DownloadItem.LocalFileId + ".pwupd";
          m_LocalInstallItem = localfile.GetItem<clsDataItemLocalInstallItem>(true);
          m_LocalInstallItem.Id = m_DownloadItem.LocalFileId;
          m_LocalInstallItem.Caption = m_DownloadItem.Caption;

          localfile.SaveDataToFile(true,null);
        }

      }

      #endregion
    }


    /// <summary>
    /// Runs the item's own handlers first, then the update manager's. Both run on the calling
    /// thread, which is a thread-pool thread while a download is in progress.
    /// </summary>
    internal void TriggerStateProgressChange()
    {
      if (m_StateProgressChanged != null)
      {
        m_StateProgressChanged(this, new PWID.EventArgs.QuaneVelEventBaseArgs());
      }
      this.UpdateManager.TriggerStateProgressChange(this);
    }










    #region Internals


    internal clsPWUpdateManager UpdateManager
    {
      get;
      private set;
    }

    internal clsDataItemDownloadItem DownloadItem
    {
      get
      {
        return m_DownloadItem;
      }
    }


    internal clsDataItemLocalInstallItem LocalInstallItem
    {
      get
      {
        return m_LocalInstallItem;
      }
    }


    #endregion

    #region Public



    /// <summary>
    /// Returns a snapshot. Each call copies the list, so later changes are not seen through an
    /// earlier result.
    /// </summary>
    public ReadOnlyCollection<IQuaneVelUpdateInfo> Collection
    {
      get
      {
        return new ReadOnlyCollection<IQuaneVelUpdateInfo>(m_Collection.ToArray().Cast<IQuaneVelUpdateInfo>().ToList());
      }
    }


    public float DownloadProgress
    {
      get
      {
        float progress = 0;
        if (m_LocalInstallItem != null)
        {
          // Progress is read from the saved local item, not computed from the bytes counted in
          // clsDownloader.
          progress = m_LocalInstallItem.Progress;
        }
        return progress;
      }
    }


    /// <summary>
    /// Get description to the last error of this item
    /// </summary>
    public string Error
    {
      get
      {
        string errormessage = "";
        if (m_LocalInstallItem != null)
        {
          errormessage = m_LocalInstallItem.Error;
        }
        return errormessage;
      }
    }


    /// <summary>
    /// Get the date of the last known error
    /// </summary>
    public DateTime? ErrorDate
    {
      get
      {
        DateTime? error_date = null;
        if (m_LocalInstallItem != null)
        {
          error_date = m_LocalInstallItem.ErrorDate;
        }
        return error_date;
      }
    }



    /// <summary>
    /// Get the state of the downloading progress
    /// </summary>
    public QuaneVelEnumUpdateInfoDownloadState DownloadState
    {
      get
      {
        QuaneVelEnumUpdateInfoDownloadState downloadstate = QuaneVelEnumUpdateInfoDownloadState.eNone;
        if (m_LocalInstallItem != null)
        {
          downloadstate = m_LocalInstallItem.State;
        }
        return downloadstate;
      }
    }


    public DateTime? InstallVersionDate
    {
      get
      {
        return m_DownloadItem.InstallItem.Version.Date;
      }
    }


    public string InstallVersion
    {
      get
      {
        return m_DownloadItem.InstallItem.Version.Version;
      }
    }


    public QuaneVelEnumUpdateInfoInstallState InstallState
    {
      get
      {
        // The lock keeps two first callers from computing the state twice. After that the cached
        // value is returned, so later changes are not reflected until a new item is built.
        lock (m_LockObject)
        {
          if (m_InstallState == null)
          {
            m_InstallState = clsDataItemUpdateCheck.GetInstallState(m_DownloadItem.InstallItem.GetItem<clsDataItemUpdateCheck>(true));

          }
        }
        return m_InstallState.Value;
      }
    }


    public string LocalVersion
    {
      get
      {
        return m_LocalVersion;
      }
    }


    public string Name
    {
      get
      {
        return m_DownloadItem.InstallItem.Caption;
      }
    }




    public string TypeId
    {
      get
      {
        return m_DownloadItem.InstallItem.GetItem<clsDataItemComponent>(true).Id;
      }
    }




    public QuaneVelEnumUpdateInfoType UpdateInfoType
    {
      get
      {
        return m_DownloadItem.InstallItem.GetItem<clsDataItemComponent>(true).Type;
      }
    }


    public string Vendor
    {
      get
      {
        return m_DownloadItem.InstallItem.Vendor;
      }
    }


    public string VersionDescription
    {
      get
      {
        return m_DownloadItem.InstallItem.GetItem<clsDataItemDescription>(true).GetItem<clsDataItemText>(true).Text;
      }
    }


    public string VersionLink
    {
      get
      {
        return m_DownloadItem.InstallItem.GetItem<clsDataItemDescription>(true).GetItem<clsDataItemFile>(true).Address;
      }
    }



    /// <summary>
    /// Explicit implementation with locked add and remove, so handlers can be changed from any
    /// thread while a download thread raises notices.
    /// </summary>
    event EventHandler<PWID.EventArgs.QuaneVelEventBaseArgs> IQuaneVelUpdateInfo.StateProgressChanged
    {
      add
      {
        lock (m_LockObject)
        {
          m_StateProgressChanged += value;
        }
      }
      remove
      {
        lock (m_LockObject)
        {
          m_StateProgressChanged -= value;
        }
      }
    }



    #endregion


  }
}
