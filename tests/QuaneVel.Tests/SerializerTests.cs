/*
 * Checks the serializer classes directly, without a manager. It covers local install records saved
 * to and loaded from .pwupd files, and the server list tree pulled level by level from the local
 * HTTP server. It also covers version and install-state checks against local files, and the
 * separate installer program run on a record. NewRecord and Load share one record layout: a file
 * named after the id holds a single local install item. Statics.LocalCachePath must be set before
 * the file is created so that saving lands in the test's cache folder.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using PWBO.UpdateManager.Serializer;
using PWBO.UpdateManager.Serializer.Classes.Data.DataFile;
using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;
using PWID.Enumerations;
using Xunit;

namespace QuaneVel.Tests
{
  public class SerializerTests : IDisposable
  {
    private readonly clsTestEnvironment m_Env = new clsTestEnvironment();

    public void Dispose()
    {
      m_Env.Dispose();
    }

    private clsDataItemLocalInstallItem NewRecord(string id)
    {
      Statics.LocalCachePath = m_Env.CachePath;
      clsDataFileLocalInstallItem file = new clsDataFileLocalInstallItem { Filename = id + ".pwupd" };
      // GetItem with true returns an item even from a new file that holds none yet.
      clsDataItemLocalInstallItem record = file.GetItem<clsDataItemLocalInstallItem>(true);
      record.Id = id;
      return record;
    }

    private clsDataItemLocalInstallItem Load(string id)
    {
      // Reads the record back through the file factory, so the loaded values come from disk rather
      // than from the object in memory.
      return clsDataFileBase.FactoryLoadFromFile<clsDataFileLocalInstallItem>(Path.Combine(m_Env.CachePath, id + ".pwupd")).GetItem<clsDataItemLocalInstallItem>(true);
    }

    [Fact]
    public void LocalInstallRecordSavedAndLoadedKeepsStateErrorFileAndSize()
    {
      clsDataItemLocalInstallItem record = NewRecord("rec");
      // Records rec.tmp as the local file, with an expected size of 200 bytes.
      record.SetLocalFile("rec.tmp", 200);
      record.SetState(QuaneVelEnumUpdateInfoDownloadState.ePaused, true);
      record.Error = "broken";
      record.SaveChanges();
      // Only 50 of the expected 200 bytes exist on disk, so the loaded record reports a download
      // size of 50 and progress 25 (50 / 200 * 100).
      File.WriteAllBytes(Path.Combine(m_Env.CachePath, "rec.tmp"), new byte[50]);

      clsDataItemLocalInstallItem loaded = Load("rec");
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.ePaused, loaded.State);
      Assert.Equal("broken", loaded.Error);
      Assert.True(loaded.IsErrorPending);
      Assert.Equal(record.ErrorDate, loaded.ErrorDate);
      Assert.Equal("rec.tmp", loaded.LocalFile);
      Assert.Equal(200, loaded.LocalFileSize);
      Assert.Equal(50, loaded.DownloadSize);
      Assert.Equal(25, loaded.Progress);
    }

    [Fact]
    public void SetStateClearsAPendingErrorOnlyWhenAsked()
    {
      clsDataItemLocalInstallItem record = NewRecord("state");
      record.Error = "broken";
      // The second argument decides whether a pending error is cleared; false keeps both the
      // message and the pending flag.
      record.SetState(QuaneVelEnumUpdateInfoDownloadState.ePaused, false);
      Assert.True(record.IsErrorPending);
      Assert.Equal("broken", record.Error);
      // Switching to eReady with clearing empties the message, and progress becomes 100 although
      // no local file size was set.
      record.SetState(QuaneVelEnumUpdateInfoDownloadState.eReady, true);
      Assert.False(record.IsErrorPending);
      Assert.Equal("", record.Error);
      Assert.Equal(100, record.Progress);
    }

    [Fact]
    public void ServerFileWithNestedFilesLoadsIntoOneTreeThatSavesAndLoadsBack()
    {
      Statics.LocalCachePath = m_Env.CachePath;
      // The server list is built in three levels, each fetched from the local server with the same
      // 0 and 100 arguments. The top file comes first, then each entry's download list, then each
      // download item's install description.
      clsDataFileServer server = clsDataFileBase.FactoryLoadFromServer<clsDataFileServer>("http://127.0.0.1:" + m_Env.Port + "/updates.pwupd", null);
      clsDataFileBase.FactoryLoadSubStructureFromServer<clsDataItemServer, clsDataFileDownloadItem>(server, null, 0, 100, false, null);
      foreach (clsDataItemServer entry in server.GetItems<clsDataItemServer>())
      {
        clsDataFileBase.FactoryLoadSubStructureFromServer<clsDataItemDownloadItem, clsDataFileInstallItem>(entry, null, 0, 100, false, null);
      }
      // Saves the whole tree into the cache as quanevel.pwupd, which the following load reads
      // back.
      server.SaveDataToFile(true);

      clsDataFileServer loaded = clsDataFileBase.FactoryLoadFromFile<clsDataFileServer>(Path.Combine(m_Env.CachePath, "quanevel.pwupd"));
      Assert.Equal("1", loaded.FileVersion);
      var items = loaded.GetItems<clsDataItemServer>().SelectMany(entry => entry.GetItems<clsDataItemDownloadItem>()).ToList();
      // Download items of all entries come out in the served order: the two of the main list, then
      // the two of the extra list.
      Assert.Equal(new[] { "frame", "dtm", "tools", "missing" }, items.Select(item => item.Id));
      clsDataItemInstallItem dtm = items[1].InstallItem;
      Assert.Equal(clsTestEnvironment.CDTM, dtm.Caption);
      Assert.Equal(new DateTime(2026, 10, 1), dtm.Version.Date);
      Assert.Equal(QuaneVelEnumUpdateInfoType.Dtms, dtm.Component.Type);
      // Index 1 is the second catalogue node of the package's single DTM, the temperature
      // transmitter.
      clsDataItemCatalogueNode node = dtm.Component.GetItems<clsDataItemDtm>().Single().GetItems<clsDataItemCatalogueNode>()[1];
      Assert.Equal("TT-200", node.DeviceTypeId);
      Assert.Equal(16, node.Icon.Width);
      Assert.Equal(2, node.GetItems<clsDataItemSupportedProtocol>().Count);
      // GetData returns the identification string that the catalogue node hands out for a HART
      // request.
      Assert.Equal("ManufacturerId=0x26;DeviceType=0x4712", node.GetItems<clsDataItemDeviceTypeInformation>().Single().GetData());
      Assert.EndsWith("/main/dtm_setup.sh", dtm.Install.File.Address);
    }

    [Fact]
    public void InstallStateAndLocalVersionFollowTheLocalFile()
    {
      clsDataItemInstallItem install = new clsDataItemInstallItem();
      install.Version.File = "PWBO.UpdateManager.dll";
      clsDataItemUpdateCheck check = install.GetItem<clsDataItemUpdateCheck>(true);
      check.File = "PWBO.UpdateManager.dll";

      install.Version.Version = "5.0.6.0";
      Assert.Equal(QuaneVelEnumUpdateInfoInstallState.UpdateAvailable, clsDataItemUpdateCheck.GetInstallState(check));
      Assert.Equal("5.0.5.31", clsDataItemVersion.GetLocalVersionInfo(m_Env.Kernel, install.Version));
      install.Version.Version = "5.0.5.31";
      Assert.Equal(QuaneVelEnumUpdateInfoInstallState.Installed, clsDataItemUpdateCheck.GetInstallState(check));

      // A file under %QUANEVEL_DATA% that does not exist gives NotInstalled, and -/- as the local
      // version.
      check.File = install.Version.File = "%QUANEVEL_DATA%/nothing.dll";
      Assert.Equal(QuaneVelEnumUpdateInfoInstallState.NotInstalled, clsDataItemUpdateCheck.GetInstallState(check));
      Assert.Equal("-/-", clsDataItemVersion.GetLocalVersionInfo(m_Env.Kernel, install.Version));
    }

    [Fact]
    public void InstallerRunsThePackageOfADescriptionAndReturnsItsExitCode()
    {
      clsDataItemLocalInstallItem record = NewRecord("run");
      // The record points at run.sh with size 0; the installer is given the record's .pwupd file
      // and runs that package.
      record.SetLocalFile("run.sh", 0);
      record.SaveChanges();
      string script = Path.Combine(m_Env.CachePath, "run.sh");
      // The script creates ran in its working directory, which must be the cache folder for the
      // check below to pass, and exits with 7.
      File.WriteAllText(script, "#!/bin/sh\ntouch ran\nexit 7\n");
      PWUtil5.clsFile.AllowAllAccess(script);

      Assert.Equal(7, RunInstaller("/UPDATEDESCRIPTION \"" + Path.Combine(m_Env.CachePath, "run.pwupd") + "\""));
      Assert.True(File.Exists(Path.Combine(m_Env.CachePath, "ran")));
      // A description file that does not exist gives a nonzero exit code.
      Assert.NotEqual(0, RunInstaller("/UPDATEDESCRIPTION \"" + Path.Combine(m_Env.CachePath, "none.pwupd") + "\""));
    }

    private static int RunInstaller(string arguments)
    {
      // Runs the installer executable from the test output folder under mono, without shell
      // execute, and waits for its exit code.
      using (Process process = Process.Start(new ProcessStartInfo("mono", "\"" + Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PWUpdateInstaller.Exe") + "\" " + arguments) { UseShellExecute = false }))
      {
        process.WaitForExit();
        return process.ExitCode;
      }
    }
  }
}
