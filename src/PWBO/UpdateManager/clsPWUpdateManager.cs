/*
 * Keeps the list of available update packages for the kernel and drives downloading and installing
 * them. At startup it loads a cached server description file in the background, and a refresh
 * loads it again from the remote server. Either way the data goes through SetServer, which is the
 * only place m_Server is assigned. Under m_LockObject it carries local file ids over from the old
 * data, deletes cached files no longer referenced, rebuilds the update info list and the DTM
 * catalogue list, and then raises UpdateInfoChanged. Each Begin/End pair queues a private Action
 * method through AsyncResultFactory, which completes the async result with a value or an
 * exception. Downloads reuse one clsDownloader per local file id, and install is serialised by a
 * timed try-lock on m_ActionLockObject.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;                         // Application,...
using System.Collections.ObjectModel;

using PWUtil5;

using PWID;
using PWID.Enumerations;
using PWID.Errors;
using PWID.EventArgs;
using PWID.EventArgs.Tags;
using PWID.Exceptions;
using PWID.Interfaces;
using PWID.Details.Interfaces;

using PWID.Intern.Interfaces;

using System.Collections.Concurrent;
using System.IO;

using System.Net.NetworkInformation;

using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;
using PWBO.UpdateManager.Serializer.Classes.Data.DataFile;
using PWBO.UpdateManager.Serializer.Classes.General;

using PWBO.UpdateManager.Classes;



namespace PWBO.UpdateManager
{
  using clsDataItemDownloadItem           = PWBO.UpdateManager.Serializer.Classes.Data.DataItem.clsDataItemDownloadItem;
  using clsDataItemDtm                    = PWBO.UpdateManager.Serializer.Classes.Data.DataItem.clsDataItemDtm;
  using clsDataItemCatalogueNode          = PWBO.UpdateManager.Serializer.Classes.Data.DataItem.clsDataItemCatalogueNode;
  using clsDataItemComponent              = PWBO.UpdateManager.Serializer.Classes.Data.DataItem.clsDataItemComponent;

  using clsDataItemLocalState             = PWBO.UpdateManager.Serializer.Classes.Data.DataItem.clsDataItemLocalState;
  using clsDataFileDownloadItem           = PWBO.UpdateManager.Serializer.Classes.Data.DataFile.clsDataFileDownloadItem;

  using clsDataItemServer                 = PWBO.UpdateManager.Serializer.Classes.Data.DataItem.clsDataItemServer;
  using PWBO.UpdateManager.Classes;
  using PWBO.UpdateManager.Serializer.Classes.Data;



  /// <summary>
  ///   Class clsPWUpdateManager
  /// </summary>
  public class clsPWUpdateManager : clsPWBase, IQuaneVelUpdateManager, IQuaneVelCatalogue, IQuaneVelNodePersistentData, IQuaneVelDeviceInt, IQuaneVelDescriptor
  {
    #region Attributes

    /// <summary>
    ///   Constant for Delay lock timeout
    /// </summary>
    private const int CLOCKTIMEOUT = 1000;

    /// <summary>
    ///   Local object reference to current PW3 kernel
    /// </summary>
    private IQuaneVelKernel m_PWBO = null;

    /// <summary>
    ///   variable all updates for this QuaneVel version
    /// </summary>
    private clsDataFileServer m_Server = null;

    /// <summary>
    ///   Certificate used to verify the server file
    /// </summary>
    private clsCertificate m_Certificate = null;

    /// <summary>
    ///   Exception raised while loading the certificate
    /// </summary>
    private Exception m_CertificateException = null;

    /// <summary>
    ///   object for locking thread.
    /// </summary>
    private object m_LockObject = new object();

    /// <summary>
    ///   object for locking main action.
    /// </summary>
    private object m_ActionLockObject = new object();

    /// <summary>
    ///   Current main action.
    /// </summary>
    private string m_LockedAction = "";

    /// <summary>
    ///   Update Information Collection
    /// </summary>
    private List<clsUpdateInfoItem> m_UpdateInfoList = new List<clsUpdateInfoItem>();

    /// <summary>
    ///   Update Information Collection
    /// </summary>
    private List<IQuaneVelCatalogueNode> m_CatalogueItemList = new List<IQuaneVelCatalogueNode>();

    /// <summary>
    ///   EventHandler for StateProgressChanged
    /// </summary>
    private EventHandler<QuaneVelEventBaseArgs> m_StateProgressChanged;

    /// <summary>
    ///   local store for LocálCachePath
    /// </summary>
    private string m_LocalCachePath = "";

    /// <summary>
    ///   Static constructor
    /// </summary>
    static clsPWUpdateManager()
    {
      // Registers the declaring type with the debug tracing under the name "UpdateManager". Being
      // in the static constructor, it runs once before the class is first used.
      PWDebug.AddDescriptorType(MethodBase.GetCurrentMethod().DeclaringType, "UpdateManager");
    }


    /// <summary>
    ///   List of downloader for update package in progress.
    /// </summary>
    private Dictionary<string, clsDownloader> m_DownloaderList = new Dictionary<string, clsDownloader>();

    /// <summary>
    ///   Address of the server file
    /// </summary>
    private string m_ServerAddress = "https://updateserver.example/dictionary/updates.pwupd";

    #endregion


    #region Properties

    /// <summary>
    /// Set only by the constructor, to the UpdateManager subfolder of the common application
    /// settings path. The cached server file, and the downloaded files matched by local file id in
    /// SetServer, live in this folder.
    /// </summary>
    public string LocalCachePath
    {
      get
      {
        return m_LocalCachePath;
      }
    }


    /// <summary>
    ///   EventHandler for CreatedNodeEvent
    /// </summary>
    private EventHandler<QuaneVelEventProjectNodeArgs> m_CreatedNodeEvent = null;


    #endregion

    #region Construction & Destruction

    /// <summary>
    ///   clsPWUpdateManager class constructor
    /// </summary>
    /// <param name="pwbo">Reference to current QuaneVel kernel instance</param>
    public clsPWUpdateManager(IQuaneVelKernel pwbo)
    {
      // A missing or unreadable certificate never stops construction. The failure is kept in
      // m_CertificateException and m_Certificate stays null, and DoRefresh passes that null
      // certificate to FactoryLoadFromServer.
      try
      {
        string certificatetext = "";

        // GetManifestResourceStream returns null when no resource of that name is embedded, which
        // is why the stream is checked before it is read.
        using (Stream certificatestream = Assembly.GetExecutingAssembly().GetManifestResourceStream("PWBO.UpdateManager.Resources.quanevel.crt"))
        {
          if (certificatestream != null)
          {
            using (StreamReader sr = new StreamReader(certificatestream))
            {
              certificatetext = sr.ReadToEnd();
            }
          }
        }

        // An empty resource is treated the same as a missing one.
        if (!string.IsNullOrEmpty(certificatetext))
        {
          this.m_Certificate = new clsCertificate(certificatetext);
        }
        else
        {
          this.m_CertificateException = new Exception("QuaneVel certificate not found.");
        }
      }
      catch (Exception excep)
      {
        this.m_CertificateException = excep;
      }

      // The kernel has to be stored before the next lines, which read both paths from its
      // UserInterface.SystemInformation; a null kernel throws here, after the certificate has
      // already been handled.
      this.m_PWBO = pwbo;


      this.m_LocalCachePath = Path.Combine(this.m_PWBO.UserInterface.SystemInformation.CommonAppSettingsPath, "UpdateManager");
      // The cache and schema paths also go into static fields of the serializer, which every
      // instance shares, so a second manager overwrites what the first one set.
      global::PWBO.UpdateManager.Serializer.Statics.LocalCachePath = this.m_LocalCachePath;
      global::PWBO.UpdateManager.Serializer.Statics.XsdPath = Path.Combine(this.m_PWBO.UserInterface.SystemInformation.Path, "XmlSchemas");

      // Reading the cached file runs in the background and may still be going when the constructor
      // returns, so both collections can be empty until SetServer raises UpdateInfoChanged. It
      // only reads the local file, so it does not depend on the server address set below.
      AsyncResultFactory.StartAction(ActionReadAvailableUpdates);

      // Registry value UpdateManagerHttpLog under the settings key, empty by default, is handed to
      // the HTTP helper as the log writer path.
      string httplogpath = clsRegistry.GetRegValue(this.m_PWBO.UserInterface.SystemInformation.KeySettings, "", "", "UpdateManagerHttpLog", "").ToString();
      clsHttpHelper.SetLogWriter(httplogpath);

      // The current field value is passed as the registry default, so the built-in address stays
      // in use unless UpdateManagerServer is set.
      this.m_ServerAddress = clsRegistry.GetRegValue(this.m_PWBO.UserInterface.SystemInformation.KeySettings, "", "", "UpdateManagerServer", this.m_ServerAddress).ToString();
    }

    /// <summary>
    ///   Destructor
    /// </summary>
    /// <param name="disposing"></param>
    protected override bool Dispose(bool disposing)
    {
      // Holding the dictionary lock keeps the download actions, which take the same lock to add
      // downloaders, from adding one while the existing ones are disposed and the list is cleared.
      // The kernel reference is cleared inside the same lock.
      lock (this.m_DownloaderList)
      {
        this.m_PWBO = null;

        foreach (KeyValuePair<string, clsDownloader> item in this.m_DownloaderList)
        {
          item.Value.Dispose();
        }

        this.m_DownloaderList.Clear();
      }

      return base.Dispose(disposing);
    }


    #endregion


    #region Server File Action

    /// <summary>
    ///   ActionReadAvailableUpdates
    /// </summary>
    /// <param name="state"></param>
    private void ActionReadAvailableUpdates(object state)
    {
      // Loads quanevel.pwupd from the cache folder if it exists. With no file, m_Server stays
      // null, the lists stay empty and no event is raised. Errors are only traced, since this runs
      // in the background without an async result to report to.
      try
      {
        PWDebug.TraceIn();

        string localfile = Path.Combine(this.m_LocalCachePath, "quanevel.pwupd");

        if (File.Exists(localfile))
        {
          clsDataFileServer tmpserver = clsDataFileBase.FactoryLoadFromFile<clsDataFileServer>(localfile);
          // saveflag stays false, because the data was just read from the cache file and does not
          // need writing back.
          this.SetServer(tmpserver);
        }

        PWDebug.TraceOut();
      }
      catch (Exception excep)
      {
        PWDebug.ShowException(excep);
      }
    }


    /// <summary>
    /// Writes the current server data under m_LockObject, so it cannot run while SetServer is
    /// replacing m_Server. It does nothing before any server data has been loaded.
    /// </summary>
    internal void SaveServerFile()
    {
      lock (this.m_LockObject)
      {
        if (this.m_Server != null)
        {
          this.m_Server.SaveDataToFile(true);
        }
      }
    }

    /// <summary>
    ///   Sets the server.
    /// </summary>
    /// <param name="server">The server.</param>
    /// <param name="saveflag">if set to <c>true</c> [saveflag].</param>
    private void SetServer(clsDataFileServer server, bool saveflag = false)
    {
      // Example of the reconciliation: the old server entry A has downloads d1 (file F1) and d2
      // (file F2), and the new entry A has d1 and d3. The new d1 takes over F1 so its cached file
      // is still found, F2 is queued because d2 is gone, and d3 keeps the local file id it arrived
      // with.
      lock (this.m_LockObject)
      {
        // Only runs when earlier data exists; the first load has nothing to compare, so it carries
        // over and deletes nothing.
        if (this.m_Server != null)
        {
          IList<clsDataItemServer> newlist = server.GetItems<clsDataItemServer>();
          IList<clsDataItemServer> oldlist = this.m_Server.GetItems<clsDataItemServer>();

          List<string> removeids = new List<string>();

          foreach (clsDataItemServer newitem in newlist)
          {
            foreach (clsDataItemServer olditem in oldlist)
            {
              // Server entries are matched by Id. An old entry missing from the new data, or a new
              // entry with no old match, neither hands over ids nor queues any files.
              if (newitem.Id == olditem.Id)
              {
                // Check if error
                if (newitem.GetItem<clsDataItemLocalState>(true).LastError != "")
                {
                  foreach (clsDataItemDownloadItem oldupdateitem in olditem.GetItems<clsDataItemDownloadItem>())
                  {
                    removeids.Add(oldupdateitem.LocalFileId);
                  }

                  continue;
                }

                // Compare
                IList<clsDataItemDownloadItem> newupdateitemlist = newitem.GetItems<clsDataItemDownloadItem>();
                IList<clsDataItemDownloadItem> oldupdateitemlist = olditem.GetItems<clsDataItemDownloadItem>();


                foreach (clsDataItemDownloadItem olddownloaditem in oldupdateitemlist)
                {
                  bool found = false;

                  foreach (clsDataItemDownloadItem newdownloaditem in newupdateitemlist)
                  {
                    // Download items are matched by Id. The first matching new item inherits the
                    // old LocalFileId, which ties it to the files already in the cache.
                    if (newdownloaditem.Id == olddownloaditem.Id)
                    {
                      newdownloaditem.LocalFileId = olddownloaditem.LocalFileId;
                      found = true;
                      break;
                    }
                  }

                  if (!found)
                  {
                    removeids.Add(olddownloaditem.LocalFileId);
                  }
                }





              }


            }
          }

          // Every cached file named after a queued id, with any extension, is deleted. A file that
          // cannot be deleted, for example because it is in use, is left behind without an error.
          foreach (string removeid in removeids)
          {
            foreach (string filename in Directory.EnumerateFiles(this.m_LocalCachePath, removeid + ".*"))
            {
              try
              {
                File.Delete(filename);
              }
              catch
              {                
              }
            }
          }

        }


        IList<clsDataItemServer> localserver;
        localserver = server.GetItems<clsDataItemServer>();

        // Flattens the download items of every server entry in the new data into one list, in
        // entry order.
        List<clsDataItemDownloadItem> downloadlist = new List<clsDataItemDownloadItem>();

        foreach (clsDataItemServer localserveritem in localserver)
        {
          downloadlist.AddRange(localserveritem.GetItems<clsDataItemDownloadItem>());
        }



        // m_Server is replaced and both lists are cleared and refilled inside m_LockObject, which
        // both Collection getters also take, so they never see a half-built list.
        this.m_Server = server;
        this.m_UpdateInfoList.Clear();
        this.m_CatalogueItemList.Clear();

        foreach (clsDataItemDownloadItem item in downloadlist)
        {
          // One info item is made per download item. A DTM-type component also adds one catalogue
          // item per catalogue node per DTM, all sharing that info item; for example two DTMs with
          // 3 and 1 nodes add 4 catalogue items.
          clsUpdateInfoItem newinfo = new clsUpdateInfoItem(this, item);
          this.m_UpdateInfoList.Add(newinfo);

          clsDataItemComponent currentcomponent = item.InstallItem.Component;

          if (currentcomponent.Type == QuaneVelEnumUpdateInfoType.Dtms)
          {
            foreach (clsDataItemDtm dtmnode in currentcomponent.GetItems<clsDataItemDtm>())
            {
              foreach (clsDataItemCatalogueNode cataloguenode in dtmnode.GetItems<clsDataItemCatalogueNode>())
              {
                this.m_CatalogueItemList.Add(new clsCatalogueItem(newinfo, dtmnode, cataloguenode));
              }
            }
          }

        }




        // Only DoRefresh passes true, so the data fetched from the server is written to the cache
        // and can be read back at the next startup.
        if (saveflag)
        {
          this.m_Server.SaveDataToFile(true);
        }
      }

      // Call Event
      EventHandler<QuaneVelEventBaseArgs> tmpevent;                                      // Local value to ensure thread safe event

      // The event is raised after the lock is released, so handlers run without holding
      // m_LockObject while they read the new collections.
      tmpevent = this.UpdateInfoChanged;

      if (tmpevent != null)
      {
        tmpevent(this, new QuaneVelEventBaseArgs());
      }
    }


    #endregion



    /// <summary>
    /// The sender passed to handlers is the changed update info item, not the manager, which is how
    /// subscribers of StateProgressChanged tell which package changed.
    /// </summary>
    internal void TriggerStateProgressChange(clsUpdateInfoItem item)
    {
      // Call Event
      EventHandler<QuaneVelEventBaseArgs> tmpevent;                                      // Local value to ensure thread safe event

      tmpevent = this.m_StateProgressChanged;

      if (tmpevent != null)
      {
        tmpevent(item, new QuaneVelEventBaseArgs());
      }
    }


    #region IQuaneVelUpdateManager


    /// <summary>
    /// Lets helper classes reach the kernel; it returns null once Dispose has run.
    /// </summary>
    internal IQuaneVelKernel PWBO
    {
      get
      {
        return this.m_PWBO;
      }
    }

    ReadOnlyCollection<IQuaneVelUpdateInfo> IQuaneVelUpdateManager.Collection
    {
      get
      {
        // Unlike the catalogue, this returns a snapshot copy, so later refreshes do not change a
        // collection already handed out. It is taken under the lock of SetServer.
        lock (this.m_LockObject)
        {
          return (new List<IQuaneVelUpdateInfo>(
              this.m_UpdateInfoList.ToArray().Cast<IQuaneVelUpdateInfo>())).AsReadOnly();
        }
      }
    }




    /// <summary>
    /// Finds the downloader for the package's local file id, or creates one, so a download that was
    /// never started in this session can still be discarded. The cache folder is created first in
    /// case it does not exist yet.
    /// </summary>
    private void ActionDiscardDownload(object state)
    {
      try
      {
        PWDebug.TraceIn();

        ActionParameterResult1<IQuaneVelUpdateInfo> actionparam = (ActionParameterResult1<IQuaneVelUpdateInfo>)state;
        AsyncResult<bool> asyncres = (AsyncResult<bool>)actionparam.AsyncResult;

        Exception excep = null;

        IQuaneVelUpdateInfo item = actionparam.Result1;
        bool rval = false;
        try
        {
          // Only packages that are this manager's own clsUpdateInfoItem objects are accepted;
          // anything else completes the action with an exception.
          if ((item as clsUpdateInfoItem) == null)
          {
            throw new Exception("ActionStartResumeDownload invalid IQuaneVelUpdateInfo package.");
          }

          if (!Directory.Exists(this.m_LocalCachePath))
          {
            Directory.CreateDirectory(this.m_LocalCachePath);
          }



          clsDownloader downloader = null;

          lock (this.m_DownloaderList)
          {
            // The dictionary is keyed by LocalFileId, so start, pause and discard for the same
            // package all use one shared downloader.
            if (this.m_DownloaderList.ContainsKey(((clsUpdateInfoItem)item).DownloadItem.LocalFileId))
            {
              downloader = this.m_DownloaderList[((clsUpdateInfoItem)item).DownloadItem.LocalFileId];
            }
            else
            {
              downloader = new clsDownloader((clsUpdateInfoItem)item);
              this.m_DownloaderList.Add(((clsUpdateInfoItem)item).DownloadItem.LocalFileId, downloader);
            }
          }


          if (downloader != null)
          {
            // Unlike pause, this call runs after the dictionary lock is released, so other actions
            // can look up downloaders while the discard runs.
            downloader.DiscardDownload();
          }

          rval = true;
        }
        catch (Exception addexcep)
        {
          excep = addexcep;
        }


        // Any failure is traced and also stored in the async result for the End call; on success
        // the result is true.
        if (excep != null)
        {
          PWDebug.ShowException(excep);
          asyncres.SetAsCompleted(excep);
        }
        else
        {
          asyncres.SetAsCompleted(rval);
        }




        PWDebug.TraceOut();

      }
      catch (Exception excep)
      {
        // The outer catch only traces; it covers failures outside the inner try, such as a state
        // object of the wrong type.
        PWDebug.ShowException(excep);
      }
    }





    /// <summary>
    /// The package is packed with a bool async result, and EndDiscardPackageDownload returns that
    /// bool through EndActionBool.
    /// </summary>
    public IAsyncResult BeginDiscardPackageDownload(IQuaneVelUpdateInfo package, AsyncCallback callback, object state)
    {
      return AsyncResultFactory.StartAction(new ActionParameterResult1<IQuaneVelUpdateInfo>(new AsyncResult<bool>(callback, state), "", package), ActionDiscardDownload);
    }


    public bool EndDiscardPackageDownload(IAsyncResult asyncResult)
    {
      return AsyncResultFactory.EndActionBool(asyncResult);
    }



    IQuaneVelUpdateInfo IQuaneVelUpdateManager.GetUpdateInfo(IQuaneVelDescriptor sourceobject)
    {
      // Reading Id means a null descriptor throws a NullReferenceException here.
      string id = sourceobject.Id;
      // Any other descriptor is looked up as an update of type Undefined.
      QuaneVelEnumUpdateInfoType infotype = QuaneVelEnumUpdateInfoType.Undefined;

      if (sourceobject is IQuaneVelCatalogueNode)
      {
        IQuaneVelCatalogueNode cataloguenode = sourceobject as IQuaneVelCatalogueNode;

        // For a catalogue node the lookup uses its DTM id rather than the descriptor id, among the
        // DTM packages.
        id = cataloguenode.DTMId;
        infotype = QuaneVelEnumUpdateInfoType.Dtms;
      }

      return this.GetUpdateInfo(infotype, id);
    }


    /// <summary>
    /// Matches on both the type and TypeId, compared with case-sensitive string equality; for
    /// example GetUpdateInfo(Dtms, "X") returns the first DTM package whose TypeId is exactly "X".
    /// </summary>
    public IQuaneVelUpdateInfo GetUpdateInfo(QuaneVelEnumUpdateInfoType infotype, string id)
    {
      IQuaneVelUpdateInfo rval = null;

      // The first matching item is returned; null if none matches. The search runs on the copy
      // that Collection takes under the lock of SetServer, never on a list being rebuilt.
      foreach (clsUpdateInfoItem item in ((IQuaneVelUpdateManager)this).Collection)
      {
        if (item.UpdateInfoType == infotype && id == item.TypeId)
        {
          rval = item;
          break;
        }
      }

      return rval;
    }




    /// <summary>
    /// Installs one package while holding m_ActionLockObject. If install is already running, the
    /// method waits up to CLOCKTIMEOUT (1000 ms) and then fails with FunctionAlreadyRunning, giving
    /// the name recorded in m_LockedAction.
    /// </summary>
    private void ActionInstall(object state)
    {
      try
      {
        PWDebug.TraceIn();

        ActionParameterResult1<IQuaneVelUpdateInfo> actionparam = (ActionParameterResult1<IQuaneVelUpdateInfo>)state;
        AsyncResultNoResult asyncres = (AsyncResultNoResult)actionparam.AsyncResult;

        Exception excep = null;

        clsUpdateInfoItem theinfo = actionparam.Result1 as clsUpdateInfoItem;
        if (theinfo == null)
        {
          excep = new QuaneVelException("Invalid QuaneVelUpdateInfo object");
        }
        else
        {

          if (Monitor.TryEnter(this.m_ActionLockObject, CLOCKTIMEOUT))
          {
            // The text stored here is what a second, rejected call reports as the running
            // function.
            this.m_LockedAction = "Install <" + theinfo.Name + ">";

            try
            {
              // The using block disposes the installer even when Start throws. The catch takes
              // every exception, so Monitor.Exit below is reached on every path and the lock is
              // never left held.
              using (clsInstaller installer = new clsInstaller(theinfo))
              {
                installer.Start();
              }
            }
            catch (Exception x)
            {
              excep = x;
            }

            Monitor.Exit(this.m_ActionLockObject);
          }
          else
          {
            excep = new QuaneVelExceptionFunctionAlreadyRunning("Function <" + this.m_LockedAction + "> currently active.");
          }
        }

        // Finish action
        if (excep != null)
        {
          asyncres.SetAsCompleted(excep);
        }
        else
        {
          // Success is reported by completing with null, since this action has no result value;
          // EndInstall only waits for completion.
          asyncres.SetAsCompleted(null);
        }

        PWDebug.TraceOut();

      }
      catch (Exception excep)
      {
        PWDebug.ShowException(excep);
      }
    }



    public IAsyncResult BeginInstall(IQuaneVelUpdateInfo package, AsyncCallback callback, object state)
    {
      return AsyncResultFactory.StartAction(new ActionParameterResult1<IQuaneVelUpdateInfo>(new AsyncResultNoResult(callback, state), "", package), ActionInstall);
    }


    public void EndInstall(IAsyncResult asyncResult)
    {
      AsyncResultFactory.EndAction(asyncResult);
    }


    /// <summary>
    ///   Zeitpunkt der letzten Aktualisierung der Updateinformationen.
    /// </summary>
    /// <value>
    ///   Zeitpunkt der letzten Aktualisierung der Updateinformationen.
    /// </value>
    public Nullable<DateTime> LastUpdate
    {
      // Null until server data has been loaded, and also when the server data has no local state
      // item.
      get
      {
        Nullable<DateTime> rval;

        rval = null;

        if (this.m_Server != null)
        {
          clsDataItemLocalState i = this.m_Server.GetItem<clsDataItemLocalState>(true);

          if (i != null)
          {
            rval = i.LastUpdate;
          }
        }

        return rval;
      }
    }




    /// <summary>
    /// Looks up or creates the downloader just as discard and start do, but without creating the
    /// cache folder. PauseDownload runs while the dictionary lock is held, so other lookups and
    /// Dispose wait until it returns.
    /// </summary>
    private void ActionPauseDownload(object state)
    {
      try
      {
        PWDebug.TraceIn();

        ActionParameterResult1<IQuaneVelUpdateInfo> actionparam = (ActionParameterResult1<IQuaneVelUpdateInfo>)state;
        AsyncResult<bool> asyncres = (AsyncResult<bool>)actionparam.AsyncResult;

        Exception excep = null;

        IQuaneVelUpdateInfo item = actionparam.Result1;
        bool rval = false;
        try
        {
          if ((item as clsUpdateInfoItem) == null)
          {
            throw new Exception("ActionPauseDownload invalid IQuaneVelUpdateInfo package.");
          }



          clsDownloader downloader = null;

          lock (this.m_DownloaderList)
          {
            if (this.m_DownloaderList.ContainsKey(((clsUpdateInfoItem)item).DownloadItem.LocalFileId))
            {
              downloader = this.m_DownloaderList[((clsUpdateInfoItem)item).DownloadItem.LocalFileId];
            }
            else
            {
              downloader = new clsDownloader((clsUpdateInfoItem)item);
              this.m_DownloaderList.Add(((clsUpdateInfoItem)item).DownloadItem.LocalFileId, downloader);
            }
            
            downloader.PauseDownload();
          }

          rval = true;
        }
        catch (Exception addexcep)
        {
          excep = addexcep;
        }


        if (excep != null)
        {
          PWDebug.ShowException(excep);
          asyncres.SetAsCompleted(excep);
        }
        else
        {
          asyncres.SetAsCompleted(rval);
        }




        PWDebug.TraceOut();

      }
      catch (Exception excep)
      {
        PWDebug.ShowException(excep);
      }
    }




    /// <summary>
    /// Like the other download actions, this completes a bool async result, which is true once the
    /// pause call has returned without throwing.
    /// </summary>
    public IAsyncResult BeginPauseDownload(IQuaneVelUpdateInfo package, AsyncCallback callback, object state)
    {
      return AsyncResultFactory.StartAction(new ActionParameterResult1<IQuaneVelUpdateInfo>(new AsyncResult<bool>(callback, state), "", package), ActionPauseDownload);
    }

    public bool EndPauseDownload(IAsyncResult asyncResult)
    {
      return AsyncResultFactory.EndActionBool(asyncResult);
    }


    /// <summary>
    /// With verbose set, DoRefresh runs inside a progress window and reports its own errors in a
    /// message box, so the action completes with true even when loading failed. Without verbose,
    /// DoRefresh gets null window args and throws, so the error reaches the async result.
    /// </summary>
    private void ActionRefresh(object state)
    {
      try
      {
        PWDebug.TraceIn();

        ActionParameterResult1<bool> actionparam = (ActionParameterResult1<bool>)state;
        AsyncResult<bool> asyncres = (AsyncResult<bool>)actionparam.AsyncResult;

        Exception excep = null;
        bool verbose = actionparam.Result1;
        try
        {
          if (verbose)
          {
            IAsyncResult action = this.m_PWBO.UserInterface.BeginShowProgressWindow(clsGuid.GetGuid(false), this, "Refresh Updatelist", this.DoRefresh);
            // A null async result from the user interface means the window could not be shown, and
            // this is reported as the action's error.
            if (action == null)
            {
              excep = new Exception("Failed to show progress window");
            }
            else
            {
              this.m_PWBO.UserInterface.EndShowProgressWindow(action);
            }
          }
          else
          {
            this.DoRefresh(this, null);
          }
        }
        catch (Exception addexcep)
        {
          excep = addexcep;
        }



        if (excep != null)
        {
          PWDebug.ShowException(excep);
          asyncres.SetAsCompleted(excep);
        }
        else
        {
          asyncres.SetAsCompleted(true);
        }

        PWDebug.TraceOut();

      }
      catch (Exception excep)
      {
        PWDebug.ShowException(excep);
      }
    }


    /// <summary>
    /// Splits the progress bar into 10 for the main file, 40 for the download sub-files and the
    /// remaining 50 across server entries. With 4 entries each step adds 50 / 4 = 12 in integer
    /// division, so the bar reports 62, 74, 86 and 98.
    /// </summary>
    private void DoRefresh(object source, QuaneVelEventWindowArgs e)
    {
      Exception tmpexcep = null;

      IQuaneVelWindow1 window = null;
      float progress = 0;
      // A null e means the non-verbose path: there is no window, no progress and no cancellation
      // check.
      if (e != null)
      {
        window = (IQuaneVelWindow1)e.Window;
      }

      // The folder must exist before SetServer saves the file or lists old files to delete.
      if (!Directory.Exists(this.m_LocalCachePath))
      {
        Directory.CreateDirectory(this.m_LocalCachePath);
      }



      clsDataFileServer ldfs = null;

      string serveraddress   = this.m_ServerAddress;

      if (window != null)
      {
        progress = progress + 10;
        window.BeginProgress(progress, "Load Information file from QuaneVel server");

        // Cancellation is checked only here and before each server entry. A request made during a
        // load takes effect at the next check.
        if (window.ProgressCancellationToken.IsCancellationRequested)
        {
          tmpexcep = new QuaneVelExceptionUserCancel();
        }
      }


      if (tmpexcep == null)
      {
        try
        {
          // Remote server
          ldfs = clsDataFileBase.FactoryLoadFromServer<clsDataFileServer>(serveraddress, this.m_Certificate);

          // Only an empty FileVersion or "1" is accepted; any other value discards the file, so
          // nothing is stored. If RequiredQuaneVelVersion is empty, the message asks the user to
          // install a new version of QuaneVel.
          if (!string.IsNullOrEmpty(ldfs.FileVersion) && ldfs.FileVersion != "1")
          {
            string version = ldfs.RequiredQuaneVelVersion;

            if (string.IsNullOrEmpty(version))
            {
              version = " a new version";
            }
            else
            {
              version = " version " + version;
            }

            tmpexcep = new Exception("Your version of QuaneVel is not compatible with the update manager serverfile. Please install" + version + " of QuaneVel.");
            ldfs = null;
          }
        }
        catch (Exception x)
        {
          // Only the message of the original exception goes into the new one, together with the
          // address that was tried.
          tmpexcep = new Exception("Failed to load: <" + serveraddress + "> Error: " + x.Message);
        }
      }

      if (ldfs != null)
      {
        Exception excep = null;

        try
        {
          // Loads the download-item files of every server entry into ldfs, passing the window, the
          // current progress of 10 and a span of 40.
          clsDataFileBase.FactoryLoadSubStructureFromServer<clsDataItemServer, clsDataFileDownloadItem>(ldfs, window, progress, 40, true, null);

          progress = progress + 40;

          IList<clsDataItemServer> serverlist = ldfs.GetItems<clsDataItemServer>();

          foreach (clsDataItemServer server in serverlist)
          {
            progress = progress + (50 / serverlist.Count);
            // The address is parsed only to show its host in the status text; a malformed address
            // throws, and the catch below records that as a general error.
            Uri uri = new Uri(server.GetItem<clsDataItemFile>(true).Address);
            IList<clsDataItemDownloadItem> updatelist = server.GetItems<clsDataItemDownloadItem>();

            string statetext = "Read information from " + uri.Host;

            if (window != null)
            {
              window.BeginProgress(progress, statetext);
              if (window.ProgressCancellationToken.IsCancellationRequested)
              {
                tmpexcep = new QuaneVelExceptionUserCancel();
                // Leaving the loop skips the remaining entries, but the partly loaded data is
                // still recorded and stored below.
                break;
              }
            }

            // Loads the install-item files under each download item of this entry, with no window.
            clsDataFileBase.FactoryLoadSubStructureFromServer<clsDataItemDownloadItem, clsDataFileInstallItem>(server, null, 0, 100, true, null);





          }
        }
        catch (QuaneVelExceptionUserCancel x)
        {
          PWDebug.ShowData(x);
          tmpexcep = x;
        }
        catch (Exception x)
        {
          PWDebug.ShowData(x);
          excep = x;
        }

        // The error from this block is recorded in the file's local state (null after a clean
        // load), and the data is stored and saved either way. A load error therefore does not stop
        // a refresh from replacing the old data.
        ldfs.GetItem<clsDataItemLocalState>(true).SetException(excep);
        this.SetServer(ldfs, true);
      }

      // Errors raised before storing, a version mismatch or a cancel are shown as a warning when a
      // window exists, and otherwise thrown to ActionRefresh.
      if (tmpexcep != null)
      {
        if (e != null)
        {
          IAsyncResult result = this.m_PWBO.UserInterface.BeginShowMessageBox(clsGuid.GetGuid(false), this, tmpexcep.Message, "Read Update information", QuaneVelEnumMessageTypes.WARNING);
          if (result != null)
          {
            this.m_PWBO.UserInterface.EndShowMessageBox(result);
          }
        }
        else
        {
          throw tmpexcep;
        }
      }










      // Closes the progress window once DoRefresh has finished reporting, including after a
      // warning has been shown.
      if (window != null)
      {
        window.BeginUnload(clsGuid.GetGuid(false));
      }
    }



    /// <summary>
    /// verbose chooses between the progress-window refresh and a silent one; EndRefresh returns the
    /// bool that ActionRefresh stored.
    /// </summary>
    public IAsyncResult BeginRefresh(bool verbose, AsyncCallback callback, object state)
    {
      return AsyncResultFactory.StartAction(new ActionParameterResult1<bool>(new AsyncResult<bool>(callback, state), "", verbose), ActionRefresh);
    }

    public bool EndRefresh(IAsyncResult asyncResult)
    {
      return AsyncResultFactory.EndActionBool(asyncResult);
    }



    /// <summary>
    ///   ActionStartResumeDownload
    /// </summary>
    /// <param name="state"></param>
    private void ActionStartResumeDownload(object state)
    {
      // Creates the cache folder, finds or creates the shared downloader for the package's local
      // file id, and calls StartResumeDownload on it after the dictionary lock is released.
      try
      {
        PWDebug.TraceIn();

        ActionParameterResult1<IQuaneVelUpdateInfo> actionparam = (ActionParameterResult1<IQuaneVelUpdateInfo>)state;
        AsyncResult<bool> asyncres = (AsyncResult<bool>)actionparam.AsyncResult;

        Exception excep = null;

        IQuaneVelUpdateInfo item = actionparam.Result1;
        bool rval = false;
        try
        {
          if ((item as clsUpdateInfoItem) == null)
          {
            throw new Exception("ActionStartResumeDownload invalid IQuaneVelUpdateInfo package.");
          }

          if (!Directory.Exists(this.m_LocalCachePath))
          {
            Directory.CreateDirectory(this.m_LocalCachePath);
          }



          clsDownloader downloader = null;

          lock (this.m_DownloaderList)
          {
            if (this.m_DownloaderList.ContainsKey(((clsUpdateInfoItem)item).DownloadItem.LocalFileId))
            {
              downloader = this.m_DownloaderList[((clsUpdateInfoItem)item).DownloadItem.LocalFileId];
            }
            else
            {
              downloader = new clsDownloader((clsUpdateInfoItem)item);
              this.m_DownloaderList.Add(((clsUpdateInfoItem)item).DownloadItem.LocalFileId, downloader);
            }
          }

          
          downloader.StartResumeDownload();

          rval = true;
        }
        catch (Exception addexcep)
        {
          excep = addexcep;
        }


        if (excep != null)
        {
          PWDebug.ShowException(excep);
          asyncres.SetAsCompleted(excep);
        }
        else
        {
          asyncres.SetAsCompleted(rval);
        }

        PWDebug.TraceOut();

      }
      catch (Exception excep)
      {
        PWDebug.ShowException(excep);
      }
    }






    /// <summary>
    /// Completes a bool async result, which EndStartResumeDownload returns: true once
    /// StartResumeDownload has returned without throwing.
    /// </summary>
    public IAsyncResult BeginStartResumeDownload(IQuaneVelUpdateInfo package, AsyncCallback callback, object state)
    {
      return AsyncResultFactory.StartAction(new ActionParameterResult1<IQuaneVelUpdateInfo>(new AsyncResult<bool>(callback, state), "", package), ActionStartResumeDownload);
    }

    public bool EndStartResumeDownload(IAsyncResult asyncResult)
    {
      return AsyncResultFactory.EndActionBool(asyncResult);
    }


    /// <summary>
    /// Subscribing and unsubscribing lock m_LockObject. TriggerStateProgressChange reads the field
    /// into a local copy without taking that lock.
    /// </summary>
    event EventHandler<QuaneVelEventBaseArgs> IQuaneVelUpdateManager.StateProgressChanged
    {
      add
      {
        lock (this.m_LockObject)
        {
          this.m_StateProgressChanged += value;
        }
      }

      remove
      {
        lock (this.m_LockObject)
        {
          this.m_StateProgressChanged -= value;
        }
      }
    }

    #endregion




    #region IQuaneVelCatalogue


    /// <summary>
    ///   Returns IQuaneVelCatalogue object.
    /// </summary>
    /// <value>
    ///   IQuaneVelCatalogue object.
    /// </value>
    public IQuaneVelCatalogue UpdateCatalogue
    {
      // The manager is its own catalogue, so this gives callers the same object through the
      // catalogue interface.
      get
      {
        return this;
      }
    }




    /// <summary>
    ///   Event for changes in UpdateInfo List.
    /// </summary>
    public event EventHandler<QuaneVelEventBaseArgs> UpdateInfoChanged;




    ReadOnlyCollection<IQuaneVelCatalogueNode> IQuaneVelCatalogue.Collection
    {
      get
      {
        ReadOnlyCollection<IQuaneVelCatalogueNode> rval = null;

        bool lockTaken = false;

        try
        {
          Monitor.Enter(this.m_LockObject, ref lockTaken);

          // The lock covers only creating the wrapper; callers enumerate it later without
          // m_LockObject.
          rval = this.m_CatalogueItemList.AsReadOnly();
        }
        finally
        {
          if (lockTaken)
          {
            Monitor.Exit(this.m_LockObject);
          }
        }


        return rval;
      }
    }

    #endregion


    #region Not implementet

    /// <summary>
    /// This interface is not supported here: every method throws NotSupportedException, and so does
    /// subscribing or unsubscribing its events.
    /// </summary>
    IAsyncResult IQuaneVelNodePersistentData.BeginGetPersistentData(string invokeid, IQuaneVelDescriptor Descriptor, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    string IQuaneVelNodePersistentData.EndGetPersistentData(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    event EventHandler<QuaneVelEventActionPersistentDataArgs> IQuaneVelNodePersistentData.GetPersistentDataEvent
    {
      add { throw new NotSupportedException(); }
      remove { throw new NotSupportedException(); }
    }

    IAsyncResult IQuaneVelNodePersistentData.BeginSetPersistentData(string invokeid, IQuaneVelDescriptor Descriptor, string data, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    bool IQuaneVelNodePersistentData.EndSetPersistentData(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    event EventHandler<QuaneVelEventActionBaseArgs> IQuaneVelNodePersistentData.SetPersistentDataEvent
    {
      add { throw new NotSupportedException(); }
      remove { throw new NotSupportedException(); }
    }



    /// <summary>
    /// Takes the action lock only long enough to record "Create node" and releases it at once, so
    /// an install is blocked just for that moment. It then shows the UpdateManager window modally
    /// for the catalogue node. Every path completes with an exception: after the window closes
    /// normally the result is a user-cancel exception, and no project node is returned.
    /// </summary>
    private void ActionCreateNode(object state)
    {
      try
      {
        PWDebug.TraceIn();

        ActionParameterResult3<IQuaneVelProjectNode, IQuaneVelCatalogueNode, bool> actionparam = (ActionParameterResult3<IQuaneVelProjectNode, IQuaneVelCatalogueNode, bool>)state;
        AsyncResult<IQuaneVelProjectNode> asyncres = (AsyncResult<IQuaneVelProjectNode>)actionparam.AsyncResult;

        Exception excep = null;

        bool notify = false;

        if (Monitor.TryEnter(this.m_ActionLockObject, CLOCKTIMEOUT))
        {
          this.m_LockedAction = "Create node";
          Monitor.Exit(this.m_ActionLockObject);

          try
          {
            AsyncActionHelper.ShowModalWindow(this.m_PWBO.UserInterface, actionparam.Result2, QuaneVelEnumUserinterfaceType.UpdateManager, "", null);

            excep = new QuaneVelExceptionUserCancel();
          }
          catch (Exception x)
          {
            excep = x;
          }
        }
        else
        {
          excep = new QuaneVelExceptionFunctionAlreadyRunning("Function <" + this.m_LockedAction + "> currently active.");
        }

        // Finish action
        if (excep != null)
        {
          asyncres.SetAsCompleted(excep);
        }
        else if (! notify)
        {
          asyncres.SetAsCompleted(null);
        }

        PWDebug.TraceOut();
      }
      catch (Exception excep)
      {
        PWDebug.ShowException(excep);
      }
    }




    #endregion


    #region IQuaneVelDeviceInt


    IAsyncResult IQuaneVelDeviceInt.BeginCreateNode(IQuaneVelProjectNode parent, IQuaneVelCatalogueNode cataloguenode, bool triggersetdeviceaddress, AsyncCallback callback, object state)
    {
      // The parent, the catalogue node and the flag go into one parameter object; ActionCreateNode
      // reads only the catalogue node, as Result2.
      return AsyncResultFactory.StartAction(new ActionParameterResult3<IQuaneVelProjectNode, IQuaneVelCatalogueNode, bool>(new AsyncResult<IQuaneVelProjectNode>(callback, state), "", parent, cataloguenode, triggersetdeviceaddress), ActionCreateNode);
    }

    IQuaneVelProjectNode IQuaneVelDeviceInt.EndCreateNode(IAsyncResult asyncResult)
    {
      return AsyncResultFactory.EndAction<IQuaneVelProjectNode>(asyncResult);
    }

    /// <summary>
    /// These accessors lock the manager instance itself, not m_LockObject, so they are not
    /// serialised with SetServer.
    /// </summary>
    event EventHandler<QuaneVelEventProjectNodeArgs> IQuaneVelDeviceInt.CreatedNodeEvent
    {
      add
      {
        lock (this)
        {
          this.m_CreatedNodeEvent += value;
        }
      }

      remove
      {
        lock (this)
        {
          this.m_CreatedNodeEvent -= value;
        }
      }
    }


    #region Not implementet

    /// <summary>
    /// The rest of the device interface is not supported here: each member throws
    /// NotSupportedException when called, and so does subscribing to or unsubscribing from its
    /// events.
    /// </summary>
    bool IQuaneVelDeviceInt.CatalogueUpdateRequired
    {
      get { throw new NotSupportedException(); }
    }

    IAsyncResult IQuaneVelDeviceInt.BeginCatalogueScanFinished(AsyncCallback callback, object state, bool success)
    {
      throw new NotSupportedException();
    }

    void IQuaneVelDeviceInt.EndCatalogueScanFinished(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginCreateCatalogueNodeFromBlob(string data, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    IQuaneVelCatalogueNode IQuaneVelDeviceInt.EndCreateCatalogueNodeFromBlob(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginCreateNodeFromBlob(IQuaneVelProjectNode parentnode, IQuaneVelPersistentDataItem data, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    IQuaneVelProjectNode IQuaneVelDeviceInt.EndCreateNodeFromBlob(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginCreateNodeFromClipboard(IQuaneVelProjectNode parentnode, IQuaneVelClipboardNode clipnode, bool rootnode, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    IQuaneVelProjectNode IQuaneVelDeviceInt.EndCreateNodeFromClipboard(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginCreatePersistentObjectFromPW4Data(IQuaneVelPersistentDataItem dataitem, string id, string parentid, string parentdtmid, string parentchannelname, ReadOnlyCollection<string> childrendtmids, string data, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    bool IQuaneVelDeviceInt.EndCreatePersistentObjectFromPW4Data(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    event EventHandler<QuaneVelEventProjectNodeArgs> IQuaneVelDeviceInt.DeletedNodeEvent
    {
      add { throw new NotSupportedException(); }
      remove { throw new NotSupportedException(); }
    }

    IAsyncResult IQuaneVelDeviceInt.BeginDeleteNode(IQuaneVelProjectNode node, bool deletepermanent, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    bool IQuaneVelDeviceInt.EndDeleteNode(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginDestroyProject(bool force, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    bool IQuaneVelDeviceInt.EndDestroyProject(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginExchangeProjectNode(IQuaneVelProjectNode prjnod, IQuaneVelCatalogueNode cataloguenod, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    IQuaneVelProjectNode IQuaneVelDeviceInt.EndExchangeProjectNode(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginGetCatalogueNodes(CancellationToken canceltoken, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    ReadOnlyCollection<IQuaneVelCatalogueNode> IQuaneVelDeviceInt.EndGetCatalogueNodes(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginInitialise(IQuaneVelKernel kernel, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    bool IQuaneVelDeviceInt.EndInitialise(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    int IQuaneVelDeviceInt.Language
    {
      get { throw new NotSupportedException(); }
    }

    IAsyncResult IQuaneVelDeviceInt.BeginMoveNode(IQuaneVelProjectNode node, IQuaneVelProjectNode newparentnode, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    bool IQuaneVelDeviceInt.EndMoveNode(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    event EventHandler<QuaneVelEventActionMoveProjectNodeArgs> IQuaneVelDeviceInt.MovedNodeEvent
    {
      add { throw new NotSupportedException(); }
      remove { throw new NotSupportedException(); }
    }

    IAsyncResult IQuaneVelDeviceInt.BeginRegisterType(Type type, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    bool IQuaneVelDeviceInt.EndRegisterType(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginSetLanguage(int languageid, AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    bool IQuaneVelDeviceInt.EndSetLanguage(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }

    IAsyncResult IQuaneVelDeviceInt.BeginTerminate(AsyncCallback callback, object state)
    {
      throw new NotSupportedException();
    }

    void IQuaneVelDeviceInt.EndTerminate(IAsyncResult asyncResult)
    {
      throw new NotSupportedException();
    }


    #endregion

    #endregion

  }

}
