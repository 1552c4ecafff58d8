using System;
using System.Xml.Serialization;

namespace PWBO.UpdateManager.Serializer.Classes.Data.DataItem
{
  /// <summary>A server entry of the server file: the address of its download list and its download items.</summary>
  public class clsDataItemServer : clsData
  {
    [XmlAttribute]
    public string Id { get; set; }
  }

  /// <summary>An available update: its install description is loaded into it as its install item.</summary>
  public class clsDataItemDownloadItem : clsData
  {
    [XmlAttribute]
    public string Id { get; set; }

    [XmlAttribute]
    public string Caption { get; set; }

    /// <summary>Name of the local install record and the cached package; null until assigned.</summary>
    [XmlAttribute]
    public string LocalFileId { get; set; }

    [XmlIgnore]
    public clsDataItemInstallItem InstallItem
    {
      get { return GetItem<clsDataItemInstallItem>(true); }
    }
  }

  /// <summary>A file: its address and the hash of its bytes.</summary>
  public class clsDataItemFile : clsData
  {
    [XmlAttribute]
    public string Address { get; set; }

    [XmlAttribute]
    public string FileHash { get; set; }
  }

  /// <summary>What a download installs: the package file.</summary>
  public class clsDataItemInstall : clsData
  {
    [XmlIgnore]
    public clsDataItemFile File
    {
      get { return GetItem<clsDataItemFile>(true); }
    }
  }

  public class clsDataItemText : clsData
  {
    [XmlText]
    public string Text { get; set; }
  }

  /// <summary>Description of a version: a text and a file with more.</summary>
  public class clsDataItemDescription : clsData { }

  /// <summary>State that this machine adds to an item: the last load error and the time of the last update.</summary>
  public class clsDataItemLocalState : clsData
  {
    public clsDataItemLocalState()
    {
      LastError = "";
    }

    [XmlAttribute]
    public string LastError { get; set; }

    [XmlIgnore]
    public DateTime? LastUpdate { get; set; }

    [XmlAttribute("LastUpdate")]
    public string LastUpdateText
    {
      get { return ToXmlDate(LastUpdate); }
      set { LastUpdate = FromXmlDate(value); }
    }

    /// <summary>Records the end of an update: its error, none when exception is null, and the time.</summary>
    public void SetException(Exception exception)
    {
      LastError = exception == null ? "" : exception.Message;
      LastUpdate = DateTime.Now;
    }
  }
}
