// Stand-in for the frame application: loads the real update manager on the kernel stand-in and reads
// typed commands, one a line, that call the module's public surface and print what comes back.
using System;
using System.Collections.ObjectModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using Microsoft.Win32;
using PWBO.UpdateManager;
using PWBO.UpdateManager.Classes;
using PWID.Classes;
using PWID.Enumerations;
using PWID.EventArgs;
using PWID.Interfaces;
using PWID.Intern.Interfaces;
using PWUpdateInstaller.Forms;

namespace QuaneVelHost
{
  internal static class Program
  {
    private static clsPWUpdateManager s_Manager;
    private static IQuaneVelUpdateManager s_Updates;

    [STAThread]
    private static int Main(string[] args)
    {
      if (args.Length < 1)
      {
        Console.Error.WriteLine("Usage: QuaneVelHost.exe <data folder> [<server file address>]");
        return 2;
      }
      // Mono probes for .dll and .exe only, while the installer's file is named PWUpdateInstaller.Exe.
      AppDomain.CurrentDomain.AssemblyResolve += (sender, e) => e.Name.StartsWith("PWUpdateInstaller,") ? System.Reflection.Assembly.LoadFrom(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "PWUpdateInstaller.Exe")) : null;
      clsHostKernel kernel = new clsHostKernel(args[0], clsHostKernel.CDEFAULTKEY, Console.Out);
      if (args.Length > 1)
      {
        Registry.SetValue(kernel.KeySettings, "UpdateManagerServer", args[1]);
      }
      s_Manager = new clsPWUpdateManager(kernel);
      s_Updates = s_Manager;
      s_Manager.UpdateInfoChanged += (sender, e) => Console.WriteLine("UpdateInfoChanged");
      s_Updates.StateProgressChanged += (sender, e) =>
      {
        IQuaneVelUpdateInfo info = (IQuaneVelUpdateInfo)sender;
        Console.WriteLine("StateProgressChanged " + info.Name + " " + info.DownloadState + " " + info.DownloadProgress.ToString("0"));
      };
      Console.WriteLine("Ready. Commands: refresh [verbose], list, show N, find TYPE ID, lastupdate, start N, pause N, discard N, wait N, install N, dialog N, catalogue, ident N PROTOCOL, about N, createnode N, quit");
      string line;
      while ((line = Console.ReadLine()) != null)
      {
        string[] words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0)
        {
          continue;
        }
        if (words[0] == "quit")
        {
          break;
        }
        try
        {
          Execute(words);
        }
        catch (Exception excep)
        {
          Console.WriteLine("Error: " + excep.Message);
        }
      }
      s_Manager.Dispose();
      return 0;
    }

    private static IQuaneVelUpdateInfo Update(string number)
    {
      return s_Updates.Collection[int.Parse(number)];
    }

    private static IQuaneVelCatalogueNode Node(string number)
    {
      return s_Updates.UpdateCatalogue.Collection[int.Parse(number)];
    }

    private static string Protocols(ReadOnlyCollection<QuaneVelProtocol> protocols)
    {
      return string.Join(",", protocols.Select(protocol => protocol.Id + "=" + protocol.Name));
    }

    private static void Execute(string[] words)
    {
      switch (words[0])
      {
        case "refresh":
          Console.WriteLine(s_Updates.EndRefresh(s_Updates.BeginRefresh(words.Length > 1 && words[1] == "verbose", null, null)));
          break;
        case "list":
          ReadOnlyCollection<IQuaneVelUpdateInfo> updates = s_Updates.Collection;
          for (int i = 0; i < updates.Count; i++)
          {
            IQuaneVelUpdateInfo u = updates[i];
            Console.WriteLine(i + ": " + u.Name + " | " + u.Vendor + " | " + u.UpdateInfoType + " " + u.TypeId + " | version " + u.InstallVersion + " of " + (u.InstallVersionDate.HasValue ? u.InstallVersionDate.Value.ToString("yyyy-MM-dd") : "") +
                              " | local " + u.LocalVersion + " | " + u.InstallState + " | " + u.DownloadState + " " + u.DownloadProgress.ToString("0") + "%" + (u.Error != "" ? " | error: " + u.Error : ""));
          }
          break;
        case "show":
          IQuaneVelUpdateInfo shown = Update(words[1]);
          Console.WriteLine(shown.Name + ": " + shown.VersionDescription + " | link: " + shown.VersionLink);
          break;
        case "find":
          IQuaneVelUpdateInfo found = s_Updates.GetUpdateInfo((QuaneVelEnumUpdateInfoType)Enum.Parse(typeof(QuaneVelEnumUpdateInfoType), words[1]), words[2]);
          Console.WriteLine(found == null ? "none" : "found: " + found.Name);
          break;
        case "lastupdate":
          Console.WriteLine("Last update: " + s_Updates.LastUpdate);
          break;
        case "start":
          Console.WriteLine(s_Updates.EndStartResumeDownload(s_Updates.BeginStartResumeDownload(Update(words[1]), null, null)));
          break;
        case "pause":
          Console.WriteLine(s_Updates.EndPauseDownload(s_Updates.BeginPauseDownload(Update(words[1]), null, null)));
          break;
        case "discard":
          Console.WriteLine(s_Updates.EndDiscardPackageDownload(s_Updates.BeginDiscardPackageDownload(Update(words[1]), null, null)));
          break;
        case "wait":
          IQuaneVelUpdateInfo waited = Update(words[1]);
          for (int i = 0; i < 600 && waited.DownloadState == QuaneVelEnumUpdateInfoDownloadState.eDownloading; i++)
          {
            Thread.Sleep(100);
          }
          Console.WriteLine(waited.Name + ": " + waited.DownloadState + " " + waited.DownloadProgress.ToString("0") + "%" + (waited.Error != "" ? " error: " + waited.Error : ""));
          break;
        case "install":
          s_Updates.EndInstall(s_Updates.BeginInstall(Update(words[1]), null, null));
          Console.WriteLine("Install started" + (Update(words[1]).Error != "" ? ", error: " + Update(words[1]).Error : ""));
          break;
        case "dialog":
          Console.WriteLine(frmDownloadComponent.FactoryShowDialog(null, (clsUpdateInfoItem)Update(words[1])));
          break;
        case "catalogue":
          ReadOnlyCollection<IQuaneVelCatalogueNode> nodes = s_Updates.UpdateCatalogue.Collection;
          for (int i = 0; i < nodes.Count; i++)
          {
            IQuaneVelCatalogueNode n = nodes[i];
            IQuaneVelUpdateInfo info = s_Updates.GetUpdateInfo(n);
            Console.WriteLine(i + ": " + n.Name + " | " + n.Vendor + " | " + n.Group + " | DTM " + n.DTMId + " " + n.DTMVersion + " of " + n.DTMVersionDate + " | device type " + n.DeviceTypeId +
                              " | required " + Protocols(n.RequiredProtocols) + " | supported " + Protocols(n.SupportedProtocols) + " | icon " + n.Icon.Width + "x" + n.Icon.Height + " | update: " + (info == null ? "none" : info.Name));
          }
          break;
        case "ident":
          IQuaneVelCatalogueNode identified = Node(words[1]);
          EventHandler<QuaneVelEventActionIdentificationInformationArgs> handler = (sender, e) => Console.WriteLine("GetIdentificationInformationEvent: " + (e.Data ?? "(none)"));
          identified.GetIdentificationInformationEvent += handler;
          object data = identified.EndGetIdentificationInformation(identified.BeginGetIdentificationInformation("ident", words[2], null, null));
          identified.GetIdentificationInformationEvent -= handler;
          Console.WriteLine("Identification: " + (data ?? "(none)"));
          break;
        case "about":
          ShowAbout(Node(words[1]));
          break;
        case "createnode":
          IQuaneVelDeviceInt device = s_Manager;
          device.EndCreateNode(device.BeginCreateNode(null, Node(words[1]), false, null, null));
          Console.WriteLine("Node created");
          break;
        default:
          Console.WriteLine("Unknown command <" + words[0] + ">");
          break;
      }
    }

    /// <summary>Creates the about screen that the node names, shows it in a window and prints what it shows.</summary>
    private static void ShowAbout(IQuaneVelCatalogueNode node)
    {
      IQuaneVelControlInformation controlinfo = (IQuaneVelControlInformation)node;
      QuaneVelUserInterfaceInformation uiinfo = controlinfo.EndGetUserInterfaceInfo(controlinfo.BeginGetUserInterfaceInfo(QuaneVelEnumUserinterfaceType.AboutScreenCatalogueNode, "", null, null));
      Control control = (Control)Activator.CreateInstance(typeof(clsPWUpdateManager).Assembly.GetType(uiinfo.TypeName, true), node);
      using (Form form = new Form { Text = "About " + node.Name, AutoSize = true })
      {
        form.Controls.Add(control);
        form.Show();
        Application.DoEvents();
        Console.WriteLine("About screen " + uiinfo.TypeName + ":");
        foreach (Control child in control.Controls.Cast<Control>().SelectMany(panel => panel.Controls.Cast<Control>()))
        {
          PictureBox picture = child as PictureBox;
          Console.WriteLine("  " + (picture != null ? "picture " + picture.Image.Width + "x" + picture.Image.Height : child.Text));
        }
        form.Close();
      }
    }
  }
}
