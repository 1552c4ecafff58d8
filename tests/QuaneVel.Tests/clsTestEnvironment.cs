using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Microsoft.Win32;
using PWBO.UpdateManager;
using PWID.Interfaces;
using QuaneVelHost;
using UpdateServer;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace QuaneVel.Tests
{
  /// <summary>
  /// A copy of the example data served by the server stand-in on a free port, and the kernel of the
  /// frame stand-in on a new data folder, with its own settings key that names that server.
  /// </summary>
  public sealed class clsTestEnvironment : IDisposable
  {
    public const string CFRAME = "QuaneVel frame update", CDTM = "Example DTM package", CTOOLS = "Example tools", CMISSING = "Missing package";

    private readonly string m_Root = Path.Combine(Path.GetTempPath(), "quanevel-tests-" + Guid.NewGuid());
    private readonly List<clsPWUpdateManager> m_Managers = new List<clsPWUpdateManager>();
    private readonly string m_KeyPath = @"Software\QuaneVel\Tests\" + Guid.NewGuid();

    static clsTestEnvironment()
    {
      // Mono probes for .dll and .exe only, while the installer's file is named PWUpdateInstaller.Exe.
      AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.StartsWith("PWUpdateInstaller,") ? System.Reflection.Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PWUpdateInstaller.Exe")) : null;
    }

    public clsTestEnvironment()
    {
      TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
      probe.Start();
      Port = ((IPEndPoint)probe.LocalEndpoint).Port;
      probe.Stop();
      string data = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "..", "stubs", "UpdateServer", "data");
      foreach (string file in Directory.GetFiles(data, "*", SearchOption.AllDirectories))
      {
        string target = Path.Combine(ServerFolder, file.Substring(data.Length + 1));
        Directory.CreateDirectory(Path.GetDirectoryName(target));
        File.Copy(file, target);
        if (file.EndsWith(".pwupd"))
        {
          File.WriteAllText(target, File.ReadAllText(file).Replace("127.0.0.1:" + clsUpdateServer.CDEFAULTPORT, "127.0.0.1:" + Port));
        }
      }
      Server = new clsUpdateServer(ServerFolder, Port, 0);
      Registry.SetValue(Key, "UpdateManagerServer", "http://127.0.0.1:" + Port + "/updates.pwupd");
      Kernel = new clsHostKernel(Path.Combine(m_Root, "data"), Key, Output);
    }

    public int Port { get; private set; }

    public string ServerFolder { get { return Path.Combine(m_Root, "server"); } }

    public string CachePath { get { return Path.Combine(m_Root, "data", "UpdateManager"); } }

    public string Key { get { return @"HKEY_CURRENT_USER\" + m_KeyPath; } }

    public clsUpdateServer Server { get; private set; }

    public StringWriter Output { get; } = new StringWriter();

    public clsHostKernel Kernel { get; private set; }

    /// <summary>A new manager on the kernel; when a list is cached, it returns once the list is read.</summary>
    public clsPWUpdateManager NewManager()
    {
      clsPWUpdateManager manager = new clsPWUpdateManager(Kernel);
      m_Managers.Add(manager);
      if (File.Exists(Path.Combine(CachePath, "quanevel.pwupd")))
      {
        Assert.True(WaitFor(() => ((IQuaneVelUpdateManager)manager).Collection.Count > 0));
      }
      return manager;
    }

    /// <summary>A new manager after a successful refresh.</summary>
    public IQuaneVelUpdateManager Refreshed()
    {
      IQuaneVelUpdateManager manager = NewManager();
      Assert.True(manager.EndRefresh(manager.BeginRefresh(false, null, null)));
      return manager;
    }

    public static IQuaneVelUpdateInfo Update(IQuaneVelUpdateManager manager, string name)
    {
      return manager.Collection.Single(update => update.Name == name);
    }

    /// <summary>Replaces text in a file that the server serves.</summary>
    public void Edit(string file, string oldtext, string newtext)
    {
      string path = Path.Combine(ServerFolder, file);
      File.WriteAllText(path, File.ReadAllText(path).Replace(oldtext, newtext));
    }

    public static bool WaitFor(Func<bool> condition, int milliseconds = 20000)
    {
      for (int waited = 0; !condition(); waited += 50)
      {
        if (waited > milliseconds)
        {
          return false;
        }
        Thread.Sleep(50);
      }
      return true;
    }

    public void Dispose()
    {
      m_Managers.ForEach(manager => manager.Dispose());
      Server.Dispose();
      Registry.CurrentUser.DeleteSubKeyTree(m_KeyPath, false);
      try
      {
        Directory.Delete(m_Root, true);
      }
      catch (IOException)
      {
        // A package may still be running.
      }
    }
  }
}
