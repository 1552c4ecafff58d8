// Stand-in for the frame application's kernel and user interface: folders, settings key, message box,
// progress window and modal window in their plainest form, each printing what it shows.
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using PWID;
using PWID.Enumerations;
using PWID.EventArgs.Tags;
using PWID.Interfaces;

namespace QuaneVelHost
{
  /// <summary>
  /// Acts as kernel, user interface and system information in one object, writing each message box,
  /// progress step and modal window as a line to a synchronized writer. The message and modal calls
  /// return tasks that are already complete, while the progress handler runs as a pool task whose
  /// End call blocks until it finishes and rethrows any exception it threw.
  /// </summary>
  public class clsHostKernel : IQuaneVelKernel, IQuaneVelUserInterface, IQuaneVelSystemInformation
  {
    public const string CDEFAULTKEY = @"HKEY_CURRENT_USER\Software\QuaneVel\QuaneVelHost";

    private readonly TextWriter m_Output;

    /// <summary>
    /// A kernel whose common settings folder is datafolder. The folder is also handed to packages and
    /// update checks as the environment variable QUANEVEL_DATA.
    /// </summary>
    public clsHostKernel(string datafolder, string keysettings, TextWriter output)
    {
      CommonAppSettingsPath = System.IO.Path.GetFullPath(datafolder);
      KeySettings = keysettings;
      m_Output = TextWriter.Synchronized(output);
      Environment.SetEnvironmentVariable("QUANEVEL_DATA", CommonAppSettingsPath);
    }

    public IQuaneVelUserInterface UserInterface { get { return this; } }

    public IQuaneVelSystemInformation SystemInformation { get { return this; } }

    public string CommonAppSettingsPath { get; private set; }

    public string Path { get { return AppDomain.CurrentDomain.BaseDirectory; } }

    public string KeySettings { get; private set; }

    public IAsyncResult BeginShowMessageBox(string invokeid, object sender, string text, string caption, QuaneVelEnumMessageTypes type)
    {
      m_Output.WriteLine("MessageBox " + type + " <" + caption + ">: " + text);
      return Task.FromResult(true);
    }

    public void EndShowMessageBox(IAsyncResult asyncResult)
    {
      ((Task)asyncResult).Wait();
    }

    /// <summary>Runs the handler in a progress window that prints each step.</summary>
    public IAsyncResult BeginShowProgressWindow(string invokeid, object sender, string caption, EventHandler<QuaneVelEventWindowArgs> handler)
    {
      m_Output.WriteLine("Progress window <" + caption + "> opened");
      return Task.Run(() => handler(sender, new QuaneVelEventWindowArgs(new clsProgressWindow(m_Output))));
    }

    public void EndShowProgressWindow(IAsyncResult asyncResult)
    {
      ((Task)asyncResult).GetAwaiter().GetResult();
    }

    public IAsyncResult BeginShowModalWindow(string invokeid, IQuaneVelDescriptor descriptor, QuaneVelEnumUserinterfaceType type, string typeinfo, object data)
    {
      IQuaneVelCatalogueNodeInfo node = descriptor as IQuaneVelCatalogueNodeInfo;
      m_Output.WriteLine("Modal window " + type + " for <" + (node != null ? node.Name : descriptor.Id) + "> shown and closed");
      return Task.FromResult(true);
    }

    public void EndShowModalWindow(IAsyncResult asyncResult)
    {
      ((Task)asyncResult).Wait();
    }

    private class clsProgressWindow : IQuaneVelWindow1
    {
      private readonly TextWriter m_Output;

      public clsProgressWindow(TextWriter output)
      {
        m_Output = output;
      }

      public CancellationToken ProgressCancellationToken { get { return CancellationToken.None; } }

      public IAsyncResult BeginProgress(float progress, string text)
      {
        m_Output.WriteLine("Progress " + progress + ": " + text);
        return Task.FromResult(true);
      }

      public IAsyncResult BeginUnload(string invokeid)
      {
        m_Output.WriteLine("Progress window closed");
        return Task.FromResult(true);
      }
    }
  }
}
