/*
 * Tests how update managers build, cache and refresh their list of updates from the served list
 * file. This includes server failures, version checks of the list file, missing sub-lists and a
 * logging setting. Each test creates its own managers, either with NewManager, which only reads an
 * existing cached list, or with Refreshed, which also loads from the server. Served files are
 * edited or deleted, or the server disposed, before the manager under test reads them. A manager
 * sees those changes only on refresh or when it starts up.
 */
using System;
using System.IO;
using System.Linq;
using Microsoft.Win32;
using PWBO.UpdateManager;
using PWID.Enumerations;
using PWID.Interfaces;
using Xunit;

namespace QuaneVel.Tests
{
  public class UpdateListTests : IDisposable
  {
    private readonly clsTestEnvironment m_Env = new clsTestEnvironment();

    public void Dispose()
    {
      m_Env.Dispose();
    }

    [Fact]
    public void RefreshListsEveryUpdateOfTheServer()
    {
      IQuaneVelUpdateManager manager = m_Env.Refreshed();

      // The list follows the served order: the two entries of the main download list, then the two
      // of the extra list.
      Assert.Equal(new[] { clsTestEnvironment.CFRAME, clsTestEnvironment.CDTM, clsTestEnvironment.CTOOLS, clsTestEnvironment.CMISSING }, manager.Collection.Select(update => update.Name));
      IQuaneVelUpdateInfo frame = manager.Collection[0];
      Assert.Equal("QuaneVel Consortium e.V.", frame.Vendor);
      Assert.Equal(QuaneVelEnumUpdateInfoType.Undefined, frame.UpdateInfoType);
      Assert.Equal("5.0.6.0", frame.InstallVersion);
      Assert.Equal("5.0.5.31", frame.LocalVersion);
      Assert.Equal(QuaneVelEnumUpdateInfoInstallState.UpdateAvailable, frame.InstallState);
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.eNone, frame.DownloadState);
      Assert.Equal("Fixes the update list refresh.", frame.VersionDescription);
      Assert.Equal(QuaneVelEnumUpdateInfoInstallState.NotInstalled, manager.Collection[1].InstallState);
    }

    [Fact]
    public void VerboseRefreshReportsItsStepsAndClosesTheWindow()
    {
      IQuaneVelUpdateManager manager = m_Env.NewManager();
      // A verbose refresh reports its progress steps through the kernel, which writes them to
      // Output, and closes its progress window last.
      Assert.True(manager.EndRefresh(manager.BeginRefresh(true, null, null)));

      string output = m_Env.Output.ToString();
      Assert.Contains("Progress 10: Load Information file from QuaneVel server", output);
      Assert.Contains("Progress 100: Read information from 127.0.0.1", output);
      Assert.EndsWith("Progress window closed" + Environment.NewLine, output);
      Assert.Equal(4, manager.Collection.Count);
    }

    [Fact]
    public void RefreshWithoutServerFailsAndVerboseShowsTheErrorAsWarning()
    {
      IQuaneVelUpdateManager manager = m_Env.NewManager();
      // Disposing the server before any refresh leaves no cached list for the manager to fall back
      // on.
      m_Env.Server.Dispose();

      // A silent refresh surfaces the load failure as an exception from EndRefresh. The verbose
      // one below shows it as a warning message box and still returns true.
      Exception error = Assert.ThrowsAny<Exception>(() => manager.EndRefresh(manager.BeginRefresh(false, null, null)));
      Assert.StartsWith("Failed to load: <http://127.0.0.1:" + m_Env.Port + "/updates.pwupd>", error.Message);
      Assert.True(manager.EndRefresh(manager.BeginRefresh(true, null, null)));
      Assert.Contains("MessageBox WARNING <Read Update information>: Failed to load", m_Env.Output.ToString());
    }

    [Fact]
    public void ServerFileOfANewerVersionIsRefused()
    {
      // Raises the file version and adds the RquiredQuaneVelVersion attribute, whose value appears
      // in the refusal message.
      m_Env.Edit("updates.pwupd", "FileVersion=\"1\"", "FileVersion=\"2\" RquiredQuaneVelVersion=\"6.0\"");
      IQuaneVelUpdateManager manager = m_Env.NewManager();

      Exception error = Assert.ThrowsAny<Exception>(() => manager.EndRefresh(manager.BeginRefresh(false, null, null)));
      Assert.Equal("Your version of QuaneVel is not compatible with the update manager serverfile. Please install version 6.0 of QuaneVel.", error.Message);
      // A refused list leaves the collection empty.
      Assert.Empty(manager.Collection);
    }

    [Fact]
    public void MissingDownloadListIsRecordedAndTheOtherEntriesLoad()
    {
      // The server answers 404 for the deleted extra list. The refresh still loads the main list's
      // entries and writes the error, XML-escaped, into the cached list file.
      File.Delete(Path.Combine(m_Env.ServerFolder, "extra", "downloads.pwupd"));
      IQuaneVelUpdateManager manager = m_Env.Refreshed();

      Assert.Equal(new[] { clsTestEnvironment.CFRAME, clsTestEnvironment.CDTM }, manager.Collection.Select(update => update.Name));
      Assert.Contains("extra/downloads.pwupd&gt; Error: The remote server returned an error: (404) Not Found.", File.ReadAllText(Path.Combine(m_Env.CachePath, "quanevel.pwupd")));
    }

    [Fact]
    public void SecondRefreshDeletesDroppedUpdatesAndKeepsTheRecordsOfKeptOnes()
    {
      IQuaneVelUpdateManager manager = m_Env.Refreshed();
      // Downloads the frame package first, so that its cache record and package file exist before
      // the second refresh.
      IQuaneVelUpdateInfo frame = clsTestEnvironment.Update(manager, clsTestEnvironment.CFRAME);
      Assert.True(manager.EndStartResumeDownload(manager.BeginStartResumeDownload(frame, null, null)));
      Assert.True(clsTestEnvironment.WaitFor(() => frame.DownloadState == QuaneVelEnumUpdateInfoDownloadState.eReady));
      string[] before = Directory.GetFiles(m_Env.CachePath);

      // Renaming the dtm download item's id drops the old entry from the served list and adds a
      // new one under the same name.
      m_Env.Edit("main/downloads.pwupd", "<DownloadItem Id=\"dtm\"", "<DownloadItem Id=\"dtm2\"");
      Assert.True(manager.EndRefresh(manager.BeginRefresh(false, null, null)));

      string[] after = Directory.GetFiles(m_Env.CachePath);
      // Exactly one cache file of the dropped entry disappears and one new file appears, so the
      // count stays the same. The frame entry keeps its ready state.
      Assert.Single(before.Except(after));
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.eReady, clsTestEnvironment.Update(manager, clsTestEnvironment.CFRAME).DownloadState);
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.eNone, clsTestEnvironment.Update(manager, clsTestEnvironment.CDTM).DownloadState);
      Assert.Equal(before.Length, after.Length);
    }

    [Fact]
    public void NewManagerReadsTheCachedListWithoutRefresh()
    {
      DateTime start = DateTime.Now;
      m_Env.Refreshed();
      // With the server gone, the new manager can list entries only from the cached
      // quanevel.pwupd, and its refresh time must fall between the test start and now.
      m_Env.Server.Dispose();

      IQuaneVelUpdateManager manager = m_Env.NewManager();
      Assert.Equal(4, manager.Collection.Count);
      Assert.InRange(manager.LastUpdate.Value, start, DateTime.Now);
    }

    [Fact]
    public void UpdatesAreFoundByTypeAndIdAndCatalogueNodesFindTheirPackage()
    {
      IQuaneVelUpdateManager manager = m_Env.Refreshed();

      // GetUpdateInfo looks entries up by type and id, and the DTM's id is not found under
      // Undefined. Every catalogue node maps to the DTM package that supplied it.
      Assert.Equal(clsTestEnvironment.CFRAME, manager.GetUpdateInfo(QuaneVelEnumUpdateInfoType.Undefined, "QuaneVel").Name);
      Assert.Null(manager.GetUpdateInfo(QuaneVelEnumUpdateInfoType.Undefined, "unknown"));
      Assert.Null(manager.GetUpdateInfo(QuaneVelEnumUpdateInfoType.Undefined, "ExampleDtm"));
      Assert.All(manager.UpdateCatalogue.Collection, node => Assert.Equal(clsTestEnvironment.CDTM, manager.GetUpdateInfo(node).Name));
    }

    [Fact]
    public void HttpLogSettingLogsTheRequestsOfADownload()
    {
      string log = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".log");
      // The registry value names a new temporary log file and is set before the manager is
      // created.
      Registry.SetValue(m_Env.Key, "UpdateManagerHttpLog", log);
      IQuaneVelUpdateManager manager = m_Env.Refreshed();
      IQuaneVelUpdateInfo dtm = clsTestEnvironment.Update(manager, clsTestEnvironment.CDTM);
      manager.EndStartResumeDownload(manager.BeginStartResumeDownload(dtm, null, null));
      Assert.True(clsTestEnvironment.WaitFor(() => dtm.DownloadState == QuaneVelEnumUpdateInfoDownloadState.eReady));
      // Resets the log writer with an empty path before the log file is read and deleted.
      PWBO.UpdateManager.Serializer.Classes.General.clsHttpHelper.SetLogWriter("");

      string text = File.ReadAllText(log);
      File.Delete(log);
      // The download's log contains both a HEAD request and a file-download GET for the package.
      Assert.Contains("/main/dtm_setup.sh Method: HEAD", text);
      Assert.Contains("/main/dtm_setup.sh Method: GET (FILEDOWNLOAD)", text);
    }
  }
}
