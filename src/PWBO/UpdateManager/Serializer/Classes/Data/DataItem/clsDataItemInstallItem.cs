using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Xml.Serialization;
using PWID;
using PWID.Enumerations;

namespace PWBO.UpdateManager.Serializer.Classes.Data.DataItem
{
  /// <summary>The install description of an update: what it is, its version, component and package.</summary>
  public class clsDataItemInstallItem : clsData
  {
    [XmlAttribute]
    public string Caption { get; set; }

    [XmlAttribute]
    public string Vendor { get; set; }

    [XmlIgnore]
    public clsDataItemVersion Version
    {
      get { return GetItem<clsDataItemVersion>(true); }
    }

    [XmlIgnore]
    public clsDataItemComponent Component
    {
      get { return GetItem<clsDataItemComponent>(true); }
    }

    [XmlIgnore]
    public clsDataItemInstall Install
    {
      get { return GetItem<clsDataItemInstall>(true); }
    }
  }

  /// <summary>The version of an update; File names the local file whose version is the local one.</summary>
  public class clsDataItemVersion : clsData
  {
    public const string CNOVERSION = "-/-";

    [XmlAttribute]
    public string Version { get; set; }

    [XmlIgnore]
    public DateTime? Date { get; set; }

    [XmlAttribute("Date")]
    public string DateText
    {
      get { return Date.HasValue ? Date.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture) : null; }
      set { Date = FromXmlDate(value); }
    }

    [XmlAttribute]
    public string File { get; set; }

    /// <summary>The version of the local file that the version item names, "-/-" when there is none.</summary>
    public static string GetLocalVersionInfo(IQuaneVelKernel kernel, clsDataItemVersion version)
    {
      string localversion = GetLocalFileVersion(version.File, kernel.UserInterface.SystemInformation.Path);
      return string.IsNullOrEmpty(localversion) ? CNOVERSION : localversion;
    }

    /// <summary>
    /// The file version of a local file: environment variables are expanded and a relative path is
    /// taken from the program folder. Null when the file does not exist, empty when it has no version.
    /// </summary>
    internal static string GetLocalFileVersion(string file, string programpath)
    {
      if (string.IsNullOrEmpty(file))
      {
        return null;
      }
      string path = Path.Combine(programpath, Environment.ExpandEnvironmentVariables(file));
      if (!System.IO.File.Exists(path))
      {
        return null;
      }
      return FileVersionInfo.GetVersionInfo(path).FileVersion ?? "";
    }
  }

  /// <summary>How to find out whether an update is installed: the local file that it installs.</summary>
  public class clsDataItemUpdateCheck : clsData
  {
    [XmlAttribute]
    public string File { get; set; }

    /// <summary>
    /// Not installed when the file is missing; an update is available when the file's version is older
    /// than the version of the install item that holds this check; installed otherwise.
    /// </summary>
    public static QuaneVelEnumUpdateInfoInstallState GetInstallState(clsDataItemUpdateCheck check)
    {
      string localversion = clsDataItemVersion.GetLocalFileVersion(check.File, AppDomain.CurrentDomain.BaseDirectory);
      if (localversion == null)
      {
        return QuaneVelEnumUpdateInfoInstallState.NotInstalled;
      }
      clsDataItemInstallItem installitem = check.Parent as clsDataItemInstallItem;
      System.Version local, update;
      if (installitem != null
          && System.Version.TryParse(localversion, out local)
          && System.Version.TryParse(installitem.Version.Version, out update)
          && local < update)
      {
        return QuaneVelEnumUpdateInfoInstallState.UpdateAvailable;
      }
      return QuaneVelEnumUpdateInfoInstallState.Installed;
    }
  }

  /// <summary>The component that an update installs: its type and id, and for DTM packages the DTMs.</summary>
  public class clsDataItemComponent : clsData
  {
    [XmlAttribute]
    public string Id { get; set; }

    [XmlAttribute]
    public QuaneVelEnumUpdateInfoType Type { get; set; }
  }

  public class clsDataItemDtm : clsData
  {
    [XmlAttribute]
    public string Id { get; set; }
  }
}
