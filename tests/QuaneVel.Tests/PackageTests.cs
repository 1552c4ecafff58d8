/*
 * Drives the download, pause, discard and install paths of update entries against the
 * environment's local HTTP server, and watches the files that appear in its cache folder. Start
 * looks an entry up by name and begins or resumes its download. It returns once the manager
 * accepts the request, while the transfer continues in the background. Ends then polls the entry's
 * DownloadState until the expected state appears or about 20 seconds pass. Server.BytesPerSecond
 * throttles transfers so that a download can be caught midway, and 0 removes the throttle again.
 * One test points the package address at a raw socket that stalls, and others run shell scripts
 * and the download dialog directly.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using PWBO.UpdateManager.Classes;
using PWBO.UpdateManager.Classes.General;
using PWID.Enumerations;
using PWID.Interfaces;
using PWUpdateInstaller.Forms;
using Xunit;

namespace QuaneVel.Tests
{
  public class PackageTests : IDisposable
  {
    private readonly clsTestEnvironment m_Env = new clsTestEnvironment();
    private readonly IQuaneVelUpdateManager m_Manager;

    public PackageTests()
    {
      m_Manager = m_Env.Refreshed();
    }

    public void Dispose()
    {
      m_Env.Dispose();
    }

    /// <summary>
    /// Only asserts that the manager accepted the start, without waiting for completion, so callers
    /// follow with Ends or WaitFor.
    /// </summary>
    private IQuaneVelUpdateInfo Start(string name)
    {
      IQuaneVelUpdateInfo update = clsTestEnvironment.Update(m_Manager, name);
      Assert.True(m_Manager.EndStartResumeDownload(m_Manager.BeginStartResumeDownload(update, null, null)));
      return update;
    }

    /// <summary>
    /// Polls every 50 ms and returns false after about 20 seconds without the state, so the
    /// caller's Assert.True reports the timeout.
    /// </summary>
    private static bool Ends(IQuaneVelUpdateInfo update, QuaneVelEnumUpdateInfoDownloadState state)
    {
      return clsTestEnvironment.WaitFor(() => update.DownloadState == state);
    }

    private string[] CachedPackages(IQuaneVelUpdateInfo update)
    {
      // Lists cache files named after the entry's local file id and drops the .pwupd record,
      // leaving only package files: a finished download leaves a .sh file and a paused one a .tmp
      // file.
      return Directory.GetFiles(m_Env.CachePath, ((clsUpdateInfoItem)update).DownloadItem.LocalFileId + ".*").Select(Path.GetFileName).Where(name => !name.EndsWith(".pwupd")).ToArray();
    }

    [Fact]
    public void DownloadEndsReadyWithThePackageInTheCache()
    {
      List<float> progress = new List<float>();
      // Collects DownloadProgress from every state/progress event of any entry, reading it from
      // the sender when the event is raised.
      m_Manager.StateProgressChanged += (sender, e) => progress.Add(((IQuaneVelUpdateInfo)sender).DownloadProgress);
      IQuaneVelUpdateInfo dtm = Start(clsTestEnvironment.CDTM);

      Assert.True(Ends(dtm, QuaneVelEnumUpdateInfoDownloadState.eReady));
      Assert.Equal(100, dtm.DownloadProgress);
      // Waits until the last recorded event reports 100, and then requires the recorded values
      // never to decrease.
      Assert.True(clsTestEnvironment.WaitFor(() => progress.LastOrDefault() == 100));
      Assert.Equal(progress.OrderBy(value => value), progress);
      Assert.Equal(new[] { ((clsUpdateInfoItem)dtm).DownloadItem.LocalFileId + ".sh" }, CachedPackages(dtm));

      // Starting an entry that is already ready must raise no further events, so the count stays
      // the same.
      int events = progress.Count;
      Start(clsTestEnvironment.CDTM);
      Assert.Equal(events, progress.Count);
    }

    [Fact]
    public void WrongHashAndMissingPackageEndInNoneWithTheirErrors()
    {
      // Both downloads run at once. The tools package fails its hash check, and the missing
      // package has no file on the server, so the server answers 404.
      IQuaneVelUpdateInfo tools = Start(clsTestEnvironment.CTOOLS);
      IQuaneVelUpdateInfo missing = Start(clsTestEnvironment.CMISSING);

      // Waits on Error rather than on state, because both entries end in eNone, the state they
      // started in.
      Assert.True(clsTestEnvironment.WaitFor(() => tools.Error != "" && missing.Error != ""));
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.eNone, tools.DownloadState);
      Assert.Equal("Filehash invalid", tools.Error);
      // A package that failed its hash check leaves no file in the cache.
      Assert.Empty(CachedPackages(tools));
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.eNone, missing.DownloadState);
      Assert.Equal("The remote server returned an error: (404) Not Found.", missing.Error);
      Assert.NotNull(missing.ErrorDate);
    }

    [Fact]
    public void PausedDownloadKeepsItsPartialFileAndResumesFromIt()
    {
      // At 1000 bytes per second the transfer is slow enough to be paused after its first bytes
      // have arrived.
      m_Env.Server.BytesPerSecond = 1000;
      IQuaneVelUpdateInfo frame = Start(clsTestEnvironment.CFRAME);
      Assert.True(clsTestEnvironment.WaitFor(() => frame.DownloadProgress > 0));
      Assert.True(m_Manager.EndPauseDownload(m_Manager.BeginPauseDownload(frame, null, null)));

      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.ePaused, frame.DownloadState);
      string partial = Path.Combine(m_Env.CachePath, CachedPackages(frame).Single());
      Assert.EndsWith(".tmp", partial);
      long size = new FileInfo(partial).Length;
      // The partial file must be non-empty and below the upper bound, which shows that the pause
      // kept the bytes received so far.
      Assert.InRange(size, 1, 4920);

      m_Env.Server.BytesPerSecond = 0;
      // Resuming with the throttle off ends with a single .sh package in place of the .tmp file
      // and with no error.
      Start(clsTestEnvironment.CFRAME);
      Assert.True(Ends(frame, QuaneVelEnumUpdateInfoDownloadState.eReady));
      Assert.Equal("", frame.Error);
      Assert.EndsWith(".sh", CachedPackages(frame).Single());
    }

    [Fact]
    public void PauseReturnsWhileTheServerStallsMidTransfer()
    {
      // Port 0 lets the system choose a free loopback port for a hand-written server. It announces
      // 4921 bytes in every answer, sends only 100 of them for a GET and none for other methods,
      // and then keeps the socket open.
      TcpListener stalling = new TcpListener(IPAddress.Loopback, 0);
      stalling.Start();
      List<TcpClient> clients = new List<TcpClient>();
      new Thread(() =>
      {
        // The loop ends when Stop in the finally block makes AcceptTcpClient throw a
        // SocketException, which the empty catch absorbs.
        try
        {
          while (true)
          {
            TcpClient client = stalling.AcceptTcpClient();
            // The clients are kept so that their connections stay open until the finally block
            // closes them.
            clients.Add(client);
            StreamReader reader = new StreamReader(client.GetStream());
            string request = reader.ReadLine();
            // Reads header lines until the blank line that ends the request.
            while (reader.ReadLine() != "")
            {
            }
            byte[] answer = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nConnection: close\r\nContent-Length: 4921\r\n\r\n" + (request.StartsWith("GET") ? new string('x', 100) : ""));
            client.GetStream().Write(answer, 0, answer.Length);
          }
        }
        catch (SocketException)
        {
        }
      }) { IsBackground = true }.Start();
      // Points the frame entry's package address at the stalling listener, then builds a new
      // manager whose refresh reads the edited entry.
      m_Env.Edit("main/frame.pwupd", "127.0.0.1:" + m_Env.Port + "/main/frame_setup.sh", "127.0.0.1:" + ((IPEndPoint)stalling.LocalEndpoint).Port + "/frame_setup.sh");
      IQuaneVelUpdateManager manager = m_Env.Refreshed();
      IQuaneVelUpdateInfo frame = clsTestEnvironment.Update(manager, clsTestEnvironment.CFRAME);
      Assert.True(manager.EndStartResumeDownload(manager.BeginStartResumeDownload(frame, null, null)));
      // By the second connection the GET is blocked partway through its body; the sleep lets the
      // download settle into that stall.
      Assert.True(clsTestEnvironment.WaitFor(() => clients.Count == 2));
      Thread.Sleep(500);

      try
      {
        // Events are captured only from the pause on, so ePaused is the single expected entry.
        List<QuaneVelEnumUpdateInfoDownloadState> raised = new List<QuaneVelEnumUpdateInfoDownloadState>();
        manager.StateProgressChanged += (sender, e) => raised.Add(((IQuaneVelUpdateInfo)sender).DownloadState);
        IAsyncResult pause = manager.BeginPauseDownload(frame, null, null);
        // The pause must complete within five seconds even though the download is stuck reading
        // the stalled socket.
        Assert.True(pause.AsyncWaitHandle.WaitOne(5000));
        Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.ePaused, frame.DownloadState);
        // Waits a second to show that the abandoned transfer sets no error, changes no state and
        // raises no further event.
        Thread.Sleep(1000);
        Assert.Equal("", frame.Error);
        Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.ePaused, frame.DownloadState);
        Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.ePaused, Assert.Single(raised));
      }
      finally
      {
        // Stopping the listener ends the accept thread, and closing the clients releases the hung
        // connections.
        stalling.Stop();
        clients.ForEach(client => client.Close());
      }
    }

    [Fact]
    public void DiscardDeletesThePackageAndTheNextStartDownloadsFromZero()
    {
      IQuaneVelUpdateInfo dtm = Start(clsTestEnvironment.CDTM);
      Assert.True(Ends(dtm, QuaneVelEnumUpdateInfoDownloadState.eReady));

      // Discarding a finished package removes its cache file and returns the entry to eNone.
      Assert.True(m_Manager.EndDiscardPackageDownload(m_Manager.BeginDiscardPackageDownload(dtm, null, null)));
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.eNone, dtm.DownloadState);
      Assert.Empty(CachedPackages(dtm));

      Start(clsTestEnvironment.CDTM);
      Assert.True(Ends(dtm, QuaneVelEnumUpdateInfoDownloadState.eReady));
      Assert.Single(CachedPackages(dtm));

      // Discarding a throttled download that is still running must stop it. After half a second
      // the entry is still in eNone, and a new start completes normally.
      m_Env.Server.BytesPerSecond = 1000;
      IQuaneVelUpdateInfo frame = Start(clsTestEnvironment.CFRAME);
      Assert.True(m_Manager.EndDiscardPackageDownload(m_Manager.BeginDiscardPackageDownload(frame, null, null)));
      Thread.Sleep(500);
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.eNone, frame.DownloadState);
      m_Env.Server.BytesPerSecond = 0;
      Start(clsTestEnvironment.CFRAME);
      Assert.True(Ends(frame, QuaneVelEnumUpdateInfoDownloadState.eReady));
    }

    [Fact]
    public void InstallRunsTheDownloadedPackageThroughTheInstaller()
    {
      IQuaneVelUpdateInfo dtm = Start(clsTestEnvironment.CDTM);
      Assert.True(Ends(dtm, QuaneVelEnumUpdateInfoDownloadState.eReady));

      m_Manager.EndInstall(m_Manager.BeginInstall(dtm, null, null));
      // The install completes in the background, so the test polls for the ExampleDtm.installed
      // file that the installed package leaves in the common settings folder.
      Assert.True(clsTestEnvironment.WaitFor(() => File.Exists(Path.Combine(m_Env.Kernel.CommonAppSettingsPath, "ExampleDtm.installed"))));
      Assert.Equal("", dtm.Error);
      // A new manager reads the install state afresh and reports the DTM as installed.
      Assert.Equal(QuaneVelEnumUpdateInfoInstallState.Installed, clsTestEnvironment.Update(m_Env.NewManager(), clsTestEnvironment.CDTM).InstallState);
    }

    [Fact]
    public void InstallWithoutPackageRecordsTheMissingFile()
    {
      IQuaneVelUpdateInfo frame = clsTestEnvironment.Update(m_Manager, clsTestEnvironment.CFRAME);
      m_Manager.EndInstall(m_Manager.BeginInstall(frame, null, null));

      // The error names the cache folder path, because no package file was recorded for the entry.
      Assert.Equal("File <" + m_Env.CachePath + "> not found.", frame.Error);
    }

    [Fact]
    public void DownloadDialogClosesItselfWhenCompleteAndCancelReturnsFalse()
    {
      clsUpdateInfoItem dtm = (clsUpdateInfoItem)clsTestEnvironment.Update(m_Manager, clsTestEnvironment.CDTM);
      // FactoryShowDialog runs the download in a modal dialog and returns true after the dialog
      // closes itself on completion.
      Assert.True(frmDownloadComponent.FactoryShowDialog(null, dtm));
      Assert.Equal(QuaneVelEnumUpdateInfoDownloadState.eReady, dtm.DownloadState);

      // At 500 bytes per second the dialog stays open long enough for the helper thread to find
      // it.
      m_Env.Server.BytesPerSecond = 500;
      clsUpdateInfoItem frame = (clsUpdateInfoItem)clsTestEnvironment.Update(m_Manager, clsTestEnvironment.CFRAME);
      string label = null;
      // The helper thread waits until the dialog is open and bytes have arrived. It then reads the
      // component label and clicks Cancel on the dialog's UI thread, which makes the modal call
      // return false.
      new Thread(() =>
      {
        clsTestEnvironment.WaitFor(() => Application.OpenForms.Count > 0 && frame.DownloadProgress > 0);
        Form dialog = Application.OpenForms[0];
        dialog.BeginInvoke(new Action(() =>
        {
          label = dialog.Controls["lblComponent"].Text;
          ((Button)dialog.Controls["btCancel"]).PerformClick();
        }));
      }).Start();
      Assert.False(frmDownloadComponent.FactoryShowDialog(null, frame));
      Assert.Equal("Downloading <" + clsTestEnvironment.CFRAME + ">", label);
    }

    [Fact]
    public void ProcessToolsWaitForTheExitCodeStopWaitingOnCancelAndReportAMissingFile()
    {
      string script = Path.Combine(m_Env.Kernel.CommonAppSettingsPath, "exit.sh");
      Directory.CreateDirectory(m_Env.Kernel.CommonAppSettingsPath);
      // The script sleeps a second and then exits with 3, which checks that Execute waits for the
      // process and returns its exit code.
      File.WriteAllText(script, "#!/bin/sh\nsleep 1\nexit 3\n");
      PWUtil5.clsFile.AllowAllAccess(script);

      Assert.Equal(3, clsProcessTools.Execute(script, waitendprocess: true));
      // A cancel handler that sets Cancel turns the wait into an OperationCanceledException.
      Assert.Throws<OperationCanceledException>(() => clsProcessTools.Execute(script, cancelhandler: (sender, e) => e.Cancel = true, waitendprocess: true));
      // A missing file makes RunShellExecute return false.
      Assert.False(clsProcessTools.RunShellExecute(Path.Combine(m_Env.Kernel.CommonAppSettingsPath, "none.sh")));
    }
  }
}
