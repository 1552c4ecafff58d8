// Replacement for the frame's utility library (PWUtil5): trace output, ids, registry, files and windows.
using System;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Cryptography;
using System.Security.Principal;
using Microsoft.Win32;
using PWID.Enumerations;
using PWID.Interfaces;

namespace PWUtil5
{
  /// <summary>Debug output, written to System.Diagnostics.Trace.</summary>
  public static class PWDebug
  {
    public static void AddDescriptorType(Type type, string name)
    {
      Trace.WriteLine("Descriptor type " + type.FullName + ": " + name);
    }

    public static void TraceIn([CallerMemberName] string member = "")
    {
      Trace.WriteLine("-> " + member);
    }

    public static void TraceOut([CallerMemberName] string member = "")
    {
      Trace.WriteLine("<- " + member);
    }

    public static void ShowException(Exception exception)
    {
      Trace.WriteLine("Exception: " + exception);
    }

    public static void ShowData(int level, string text)
    {
      Trace.WriteLine("[" + level + "] " + text);
    }

    public static void ShowData(Exception exception)
    {
      Trace.WriteLine("Data: " + exception.Message);
    }

    public static void ShowError(object sender, string text)
    {
      Trace.WriteLine("Error: " + text);
    }
  }

  public static class clsGuid
  {
    /// <summary>A new guid as text, with or without braces.</summary>
    public static string GetGuid(bool braces)
    {
      return Guid.NewGuid().ToString(braces ? "B" : "D");
    }
  }

  public static class clsRegistry
  {
    /// <summary>Reads a value below key\subkey1\subkey2; the default when the key or value is missing.</summary>
    public static object GetRegValue(string key, string subkey1, string subkey2, string name, object defaultvalue)
    {
      string fullkey = key;
      foreach (string subkey in new[] { subkey1, subkey2 })
      {
        if (!string.IsNullOrEmpty(subkey))
        {
          fullkey = fullkey + "\\" + subkey;
        }
      }
      return Registry.GetValue(fullkey, name, defaultvalue) ?? defaultvalue;
    }
  }

  public static class clsFile
  {
    [DllImport("libc", SetLastError = true)]
    private static extern int chmod(string path, uint mode);

    /// <summary>SHA-256 of the file's bytes as lower-case hex.</summary>
    public static string GetFileHash(string path)
    {
      using (SHA256 sha = SHA256.Create())
      using (FileStream fs = File.OpenRead(path))
      {
        return BitConverter.ToString(sha.ComputeHash(fs)).Replace("-", "").ToLowerInvariant();
      }
    }

    /// <summary>Lets everyone read, write and run the file.</summary>
    public static void AllowAllAccess(string path)
    {
      if (Environment.OSVersion.Platform == PlatformID.Unix)
      {
        if (chmod(path, Convert.ToUInt32("777", 8)) != 0)
        {
          throw new IOException("chmod failed for <" + path + ">: " + Marshal.GetLastWin32Error());
        }
        return;
      }
      FileSecurity security = File.GetAccessControl(path);
      security.AddAccessRule(new FileSystemAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), FileSystemRights.FullControl, AccessControlType.Allow));
      File.SetAccessControl(path, security);
    }
  }

  public static class AsyncActionHelper
  {
    /// <summary>Shows a window through the host's user interface and waits until it is closed.</summary>
    public static void ShowModalWindow(IQuaneVelUserInterface userinterface, IQuaneVelDescriptor descriptor, QuaneVelEnumUserinterfaceType type, string typeinfo, object data)
    {
      IAsyncResult result = userinterface.BeginShowModalWindow(clsGuid.GetGuid(false), descriptor, type, typeinfo, data);
      userinterface.EndShowModalWindow(result);
    }
  }
}
