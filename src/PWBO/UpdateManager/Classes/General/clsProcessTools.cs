/*
 * Starts external programs through Process. RunShellExecute opens a file through the shell and
 * reports only whether the start succeeded. Execute adds a hidden window, an elevation request and
 * an optional wait with a cancel callback, and turns the Win32 cancel error into
 * OperationCanceledException.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows.Forms;
using System.IO;

namespace PWBO.UpdateManager.Classes.General
{
  public class clsProcessTools
  {


    private const int ERROR_CANCELLED = 1223; //Error code for cancelled

    /// <summary>
    /// Returns true once Start succeeds. Any exception is swallowed and gives false, and with
    /// ErrorDialog set a failed start can also show a dialog to the user.
    /// </summary>
    public static bool RunShellExecute(string file)
    {
      bool bResult = false;
      Process cmdProcess = new Process();
      cmdProcess.StartInfo.ErrorDialog = true;
      cmdProcess.StartInfo.FileName = file;
      cmdProcess.StartInfo.UseShellExecute = true;
      try
      {
        cmdProcess.Start();
        bResult = true;
      }
      catch
      {
      }
      // Releases the process handle; the started program keeps running.
      cmdProcess.Dispose();
      return bResult;
    }

    /// <summary>
    /// Execute the file, optionally hidden, with administrator rights or waiting for its end
    /// </summary>
    public static int Execute(string file, string cmdline = null, CancelEventHandler cancelhandler = null, bool hide = false, bool requiresadminrights = false, bool waitendprocess = false)
    {
      // Stays 0 when waitendprocess is false, since the exit code is only read after the wait
      // loop.
      int exit_code = 0;

      CancelEventArgs cancel_event_args = new CancelEventArgs();
      using (Process proc = new Process())
      {

        if (hide)
        {
          proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
          proc.StartInfo.CreateNoWindow = true;
        }

        if (requiresadminrights)
        {
          proc.StartInfo.Verb = "runas";
        }
        proc.StartInfo.FileName = file;
        proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(file);

        if (!string.IsNullOrEmpty(cmdline))
        {
          proc.StartInfo.Arguments = cmdline;
        }
        try
        {
          proc.Start();
          if (waitendprocess)
          {
            // Polls in 100 ms steps, so the cancel handler is asked about ten times a second.
            // Cancelling throws out of the loop and leaves the started program running; only the
            // wait ends.
            while (!proc.HasExited)
            {
              if (cancelhandler != null)
              {
                cancelhandler(proc, cancel_event_args);
                if (cancel_event_args.Cancel)
                {
                  throw new OperationCanceledException();
                }
              }

              if (proc.WaitForExit(100))
              {
                break;
              }
            }

            exit_code = proc.ExitCode;
          }

        }
        catch (Win32Exception ex)
        {
          if (ex.NativeErrorCode == ERROR_CANCELLED)
          {
            throw new OperationCanceledException();
          }
          else
          {
            throw ex;
          }
        }
      }

      return exit_code;
    }

  }
}
