/*
 * Downloads one update package into the local cache and keeps its saved state in step.
 * StartResumeDownload prepares a first start with a HEAD request for the size and an empty .tmp
 * file. StartDownload then sends a GET, with a Range when resuming, and hands the response to
 * WebRequest_Download on the thread pool, which appends to the .tmp file, checks the hash, renames
 * the file and marks the item eReady. PauseDownload and DiscardDownload abort the request from
 * another thread. m_LockObject guards the request and the local install item between these
 * threads, and state changes are saved and announced through TriggerStateProgressChange.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.IO;
using System.Threading;

using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;
using PWBO.UpdateManager.Serializer.Classes.Data.DataFile;

using PWUtil5;

using PWID.Enumerations;
using PWID.Interfaces;
using PWBO.UpdateManager.Serializer.Classes.General;

namespace PWBO.UpdateManager.Classes
{
  internal class clsDownloader : clsBase
  {

    private clsDataItemDownloadItem m_DownloadItem;
    private clsUpdateInfoItem m_InfoItem;
    private clsDataItemLocalInstallItem m_LocalInstallItem;

    /// <summary>
    /// The request in flight, or null. StopDownload and the download's finally block clear it, and
    /// AbortRequest reads it without taking the lock.
    /// </summary>
    private HttpWebRequest m_WebRequest = null;

    private object m_LockObject = new object();

    /// <summary>
    /// Set false by each StartDownload. While it is true, WebRequest_Download waits in 20 ms steps
    /// before it starts reading the response.
    /// </summary>
    private bool m_Paused = false;

    private string m_Address = "";

    public clsDownloader(clsUpdateInfoItem infoitem)
    {
      m_InfoItem = infoitem;
      m_DownloadItem = infoitem.DownloadItem;
      m_LocalInstallItem = infoitem.LocalInstallItem;
    }

    /// <summary>
    /// Disposing pauses a running download, which keeps the partial .tmp file and records ePaused
    /// for a later resume.
    /// </summary>
    protected override bool Dispose(bool disposing)
    {
      if (disposing)
      {
        PauseDownload();
      }
      return base.Dispose(disposing);
    }


    /// <summary>
    /// Aborts any transfer, deletes the cached file and returns the item to eNone with no local
    /// file and no install description, so the next StartResumeDownload begins again with a HEAD
    /// request. The notice is raised only after the lock is released.
    /// </summary>
    public void DiscardDownload()
    {
      AbortRequest();
      lock (m_LockObject)
      {
        // Built before the reset, because SetLocalFile below clears the name this path is made
        // from.
        string filepath = Path.Combine(m_InfoItem.UpdateManager.LocalCachePath, m_LocalInstallItem.LocalFile);

        StopDownload();

        if (File.Exists(filepath))
        {
          File.Delete(filepath);
        }

        m_LocalInstallItem.Caption = m_DownloadItem.Caption;
        m_LocalInstallItem.DeleteItems(typeof(clsDataItemInstall), null);
        m_LocalInstallItem.SetLocalFile("", 0);
        m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.eNone, true);

        m_LocalInstallItem.SaveChanges();
      }
      m_InfoItem.TriggerStateProgressChange();
    }


    /// <summary>
    /// Only an item in eDownloading changes to ePaused. The aborted request then ends in
    /// WebRequest_Download with RequestCanceled, which records ePaused if it gets there first.
    /// </summary>
    public void PauseDownload()
    {
      bool paused = false;
      AbortRequest();
      lock (m_LockObject)
      {
        if (m_LocalInstallItem.State == QuaneVelEnumUpdateInfoDownloadState.eDownloading)
        {
          StopDownload();

          m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.ePaused, true);
          m_LocalInstallItem.SaveChanges();
          paused = true;
        }
      }
      if (paused)
      {
        m_InfoItem.TriggerStateProgressChange();
      }
    }


    public void StartResumeDownload()
    {
      lock (m_LockObject)
      {
        #region Start Download

        // An item in eReady or eDownloading is left alone, so repeated calls do not start a second
        // request.
        if (m_LocalInstallItem.State != QuaneVelEnumUpdateInfoDownloadState.eReady)
        {
          if (m_LocalInstallItem.State != QuaneVelEnumUpdateInfoDownloadState.eDownloading)
          {
            // A fresh setup is needed in eNone, or after a failed first start that left an error
            // and no local file. A paused item with no pending error goes straight to
            // StartDownload and resumes.
            bool updatestatus = false;
            if (m_LocalInstallItem.State == QuaneVelEnumUpdateInfoDownloadState.eNone)
            {
              updatestatus = true;
            }
            else if (m_LocalInstallItem.IsErrorPending
                     && m_LocalInstallItem.LocalFile == "")
            {
              updatestatus = true;
            }

            if (updatestatus)
            {
              #region IF State none: Query RequestSize

              // The server's install description is copied into the local item, replacing any
              // earlier one. StartDownload and the final rename read the address from this copy.
              clsDataItemInstall install = m_DownloadItem.InstallItem.GetItem<clsDataItemInstall>(true);

              m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.eDownloading, true);
              m_LocalInstallItem.DeleteItems(typeof(clsDataItemInstall), null);
              m_LocalInstallItem.AddItem(install);
              try
              {
                clsHttpRequestResult result = clsHttpHelper.Request(
                    new Uri(install.File.Address),
                    "HEAD",
                    null,
                    null,
                    null,
                    null
                    );
                if (result.Exception != null)
                {
                  throw result.Exception;
                }

                // The temp name depends only on the item id, so every fresh start reuses the same
                // file name.
                string localfile = m_LocalInstallItem.Id + ".tmp";
                uint filesize32bit;
                // A missing or unparsable Content-Length, or one above uint.MaxValue (about 4 GB),
                // leaves the size 0. WebRequest_Download then raises no progress notices while
                // reading.
                uint.TryParse(result.HeaderCol.Get("Content-Length"), out filesize32bit);
                m_LocalInstallItem.SetLocalFile(
                    localfile,
                    filesize32bit
                    );

                try
                {
                  localfile = Path.Combine(m_InfoItem.UpdateManager.LocalCachePath, localfile);
                  // File.Create truncates a .tmp left from an earlier attempt, so a fresh start
                  // begins with an empty file.
                  using (File.Create(localfile))
                  {
                  }
                  clsFile.AllowAllAccess(localfile);
                }
                catch (Exception ex_file)
                {
                  m_LocalInstallItem.Error = "Error creating local download file: " + ex_file.Message;
                  m_LocalInstallItem.SetLocalFile("", 0);
                }


              }
              catch (Exception ex)
              {
                m_LocalInstallItem.SetLocalFile("", 0);
                m_LocalInstallItem.Error = ex.Message;
              }

              #endregion
            }
            // With an error pending nothing is requested. Without a local file the item falls back
            // to eNone, so the next start repeats the setup; with a partial file it stays ePaused,
            // even when a resume was asked for.
            if (!m_LocalInstallItem.IsErrorPending)
            {
              m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.eDownloading, true);
              StartDownload();
            }
            else
            {
              if (string.IsNullOrEmpty(m_LocalInstallItem.LocalFile))
              {
                m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.eNone, false);
              }
              else
              {
                // paused
                m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.ePaused, false);
              }
            }
            m_LocalInstallItem.SaveChanges();
            m_InfoItem.TriggerStateProgressChange();
          }
        }

        #endregion
      }
    }



    /// <summary>
    /// Reads the address from the local copy of the install description, replaces any running
    /// request and begins the asynchronous GET. It returns before any data arrives.
    /// </summary>
    private void StartDownload()
    {


      m_Address = m_LocalInstallItem.GetItem<clsDataItemInstall>(true).File.Address;


      try
      {
        // The previous request is aborted first, so its callback ends with RequestCanceled instead
        // of carrying on beside the new one.
        StopDownload();


        lock (m_LockObject)
        {
          m_Paused = false;

          m_WebRequest = (HttpWebRequest)HttpWebRequest.Create(
                new Uri(m_Address)
                );
          m_WebRequest.Method = "GET";
          PWDebug.ShowData(0, "HTTP Request: " + m_Address + " METHOD: " + m_WebRequest.Method);
          clsHttpHelper.WriteLog("## START     : " + DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss.ffffzzz") + "\n" +
                                 "## URL       : " + m_Address + " Method: GET (FILEDOWNLOAD)");

          // A DownloadSize of 50000, for example, sends Range: bytes=50000-, and a 206 answer is
          // then appended at the end of the file.
          if (m_LocalInstallItem.DownloadSize > 0)
          {
            m_WebRequest.AddRange(m_LocalInstallItem.DownloadSize);
          }

          // A response that is already there completes the request synchronously, and its callback
          // would then run the whole download on this thread under the lock; the callback is
          // therefore handed to the thread pool, so the start returns at once.
          m_WebRequest.BeginGetResponse(ar => ThreadPool.QueueUserWorkItem(state => WebRequest_Download(ar)), m_WebRequest);
        }

      }
      catch (Exception ex)
      {
        PWDebug.ShowData(0, "HTTP Response: " + m_Address + " EXCEPTION: " + ex.Message);
        clsHttpHelper.WriteLog("## RESPONSE  :\n" +
                                 "## Exception: " + ex.Message + "\n" +
                                 "## END       : " + DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss.ffffzzz"));
        // A failure to create or send the request is only recorded as the item's error; this
        // method changes no state.
        m_LocalInstallItem.Error = ex.Message;
      }


    }

    /// <summary>
    /// Aborts and forgets the current request under the lock, and the aborted response then ends in
    /// WebRequest_Download with RequestCanceled. Errors from Abort are logged and shown but not
    /// passed on.
    /// </summary>
    private void StopDownload()
    {
      lock (m_LockObject)
      {
        if (m_WebRequest != null)
        {
          PWDebug.ShowData(0, "HTTP Abort: " + m_Address);
          try
          {
            clsHttpHelper.WriteLog("## ABORT REQUEST " + m_Address);
            m_WebRequest.Abort();
          }
          catch (Exception ex)
          {
            clsHttpHelper.WriteLog("## ABORT  :\n" +
                                 "## Exception: " + ex.Message + "\n" +
                                 "## END       : " + DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss.ffffzzz"));
            PWDebug.ShowData(0, "HTTP Abort: " + m_Address + " EXCEPTION: " + ex.Message);
            PWDebug.ShowError(null, ex.Message);
          }
        }
        // Cleared even when Abort threw, so a later StartDownload always creates a new request.
        m_WebRequest = null;
      }

    }


    /// <summary>
    /// A read that waits on a stalled server holds the lock; aborting the request before the lock
    /// is taken ends that read with RequestCanceled, so the lock is free.
    /// </summary>
    private void AbortRequest()
    {
      HttpWebRequest request = m_WebRequest;
      if (request != null)
      {
        request.Abort();
      }
    }


    /// <summary>
    /// Setting this to true holds back a download that has not yet started reading. Once the read
    /// loop runs, the flag is no longer checked.
    /// </summary>
    public bool Paused
    {
      get
      {
        return m_Paused;
      }
      set
      {
        m_Paused = value;
      }
    }

    private void WebRequest_Download(IAsyncResult ar)
    {

      // The request comes from the async state rather than from m_WebRequest, which may already be
      // null or hold a newer request by the time this runs.
      WebRequest request = (WebRequest)ar.AsyncState;

      PWDebug.ShowData(0, "HTTP Response: " + m_Address);
      string step = "";
      try
      {

        // The size stored with the local file entry, used only to scale progress notices. A size
        // of 0 turns them off.
        long filesize = m_LocalInstallItem.LocalFileSize;
        string filepath = Path.Combine(m_InfoItem.UpdateManager.LocalCachePath, m_LocalInstallItem.LocalFile);

        long size = 0;
        int progress_old = 0;

        step = "EndGetResponse";
        using (HttpWebResponse response = (HttpWebResponse)request.EndGetResponse(ar))
        {

          byte[] buffer = new byte[20000];

          using (FileStream fs = File.OpenWrite(filepath))
          {
            // The write starts at the end of the file, which matches the Range offset sent in
            // StartDownload. A server that ignores the range answers with the whole file, which
            // then replaces the partial data.
            if (response.StatusCode != HttpStatusCode.PartialContent)
            {
              fs.SetLength(0);
            }
            fs.Seek(0, SeekOrigin.End);

            step = "GetResponseStream";
            using (Stream responseStream = response.GetResponseStream())
            {
              while (m_Paused)
              {
                Thread.Sleep(20);
              }

              step = "Read";
              int sizeread = 0;
              do
              {
                // Each read happens under the lock, so StopDownload cannot abort the request in
                // the middle of a read. A read that waits on a stalled server is aborted through
                // AbortRequest, which PauseDownload and DiscardDownload call before they take it.
                lock (m_LockObject)
                {
                  sizeread = responseStream.Read(buffer, 0, buffer.Length);
                }
                if (sizeread > 0)
                {
                  fs.Write(buffer, 0, sizeread);

                  size += sizeread;
                  clsHttpHelper.WriteLog("## RESPONSE FILEREAD " + m_Address + " SIZE: " + sizeread.ToString() + " RECEIVED: " + size.ToString() + " TOTAL: " + filesize.ToString());
                  if (filesize > 0)
                  {
                    // For example, 15000 bytes read of 60000 gives 25. A notice is raised only
                    // when this whole percentage changes, so there are at most about a hundred per
                    // transfer.
                    int progress = (int)((float)size / filesize * 100);

                    if (progress != progress_old)
                    {
                      progress_old = progress;
                      m_InfoItem.TriggerStateProgressChange();
                    }
                  }


                  Thread.Sleep(0);
                }
              }
              while (sizeread > 0);


            }

            fs.Flush();
            fs.Close();
          }
        }

        lock (m_LockObject)
        {
          // The final name is the item id plus the extension of the download address: an id of abc
          // and an address ending in setup.msi give abc.msi. An old file of that name is deleted
          // first so File.Move does not fail.
          string localfile_new = Path.Combine(m_InfoItem.UpdateManager.LocalCachePath, m_LocalInstallItem.Id + Path.GetExtension(m_LocalInstallItem.GetItem<clsDataItemInstall>(true).File.Address));
          if (File.Exists(localfile_new))
          {
            File.Delete(localfile_new);
          }

          // The hash is compared with the one in the server's download item. A mismatch deletes
          // the data and returns the item to eNone with an error, so the next start downloads from
          // scratch.
          string file_hash = clsFile.GetFileHash(filepath);
          if (file_hash == m_DownloadItem.InstallItem.Install.File.FileHash)
          {
            File.Move(filepath, localfile_new);

            m_LocalInstallItem.SetLocalFile(Path.GetFileName(localfile_new), m_LocalInstallItem.LocalFileSize);
            m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.eReady, true);
          }
          else
          {
            File.Delete(filepath);
            m_LocalInstallItem.SetLocalFile("", 0);
            m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.eNone, true);
            m_LocalInstallItem.Error = "Filehash invalid";
          }

          m_LocalInstallItem.SaveChanges();
        }

        m_InfoItem.TriggerStateProgressChange();

        clsHttpHelper.WriteLog("## END       : " + m_Address + DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss.ffffzzz"));
      }
      catch (WebException ex)
      {
        PWDebug.ShowData(0, "HTTP Response: " + m_Address + " EXCEPTION: " + ex.Message);

        clsHttpHelper.WriteLog("## RESPONSE  FILEREAD: " + m_Address + "\n" +
                                 "## Exception: (" + step + ") " + ex.Message + "\n" +
                                 "## END       : " + DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss.ffffzzz"));
        bool paused = false;
        lock (m_LockObject)
        {
          // An abort started by Pause or Stop counts as a pause, not as an error, so the partial
          // file stays usable. An item that DiscardDownload has reset stays eNone. When the aborted
          // read ends before PauseDownload takes the lock, the pause is recorded and raised here.
          if (ex.Status == WebExceptionStatus.RequestCanceled)
          {
            if (m_LocalInstallItem.State == QuaneVelEnumUpdateInfoDownloadState.eDownloading)
            {
              m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.ePaused, true);
              paused = true;
            }
          }
          else
          {
            // Any other network failure resets the item to eNone with the error. The next start
            // then repeats the HEAD request and truncates the .tmp file.
            m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.eNone, true);
            m_LocalInstallItem.Error = ex.Message;
          }
          m_LocalInstallItem.SaveChanges();
        }
        if (paused)
        {
          m_InfoItem.TriggerStateProgressChange();
        }

      }
      catch (Exception ex)
      {
        PWDebug.ShowData(0, "HTTP Response: " + m_Address + " EXCEPTION: " + ex.Message);

        clsHttpHelper.WriteLog("## RESPONSE  FILELOAD: " + m_Address + "\n" +
                       "## Exception: (" + step + ") " + ex.Message + "\n" +
                       "## END       : " + DateTime.Now.ToString("yyyy-dd-MM HH:mm:ss.ffffzzz"));
        lock (m_LockObject)
        {
          m_LocalInstallItem.SetState(QuaneVelEnumUpdateInfoDownloadState.eNone, true);
          m_LocalInstallItem.Error = ex.Message;
          m_LocalInstallItem.SaveChanges();
        }

      }
      finally
      {
        lock (m_LockObject)
        {
          // The field is cleared only if it still holds this request, so a request started
          // meanwhile by StartDownload is not lost.
          if (request == m_WebRequest)
          {
            m_WebRequest = null;
          }
        }
      }


    }


  }
}
