using System;
using System.IO;
using System.Xml.Serialization;
using PWBO.UpdateManager.Serializer.Classes.Data.DataFile;
using PWID.Enumerations;

namespace PWBO.UpdateManager.Serializer.Classes.Data.DataItem
{
  /// <summary>
  /// The local install record of an update: its download state, the local file in the cache with the
  /// size expected from the server, and the last error.
  /// </summary>
  public class clsDataItemLocalInstallItem : clsData
  {
    private string m_Error = "";

    public clsDataItemLocalInstallItem()
    {
      LocalFile = "";
    }

    [XmlAttribute]
    public string Id { get; set; }

    [XmlAttribute]
    public string Caption { get; set; }

    /// <summary>Name of the local file in the cache, empty when there is none.</summary>
    [XmlAttribute]
    public string LocalFile { get; set; }

    /// <summary>Size of the whole file as the server reported it.</summary>
    [XmlAttribute]
    public long LocalFileSize { get; set; }

    [XmlAttribute]
    public QuaneVelEnumUpdateInfoDownloadState State { get; set; }

    /// <summary>The last error; setting one makes it pending until a state change clears it.</summary>
    [XmlAttribute]
    public string Error
    {
      get { return m_Error; }
      set
      {
        m_Error = value ?? "";
        IsErrorPending = m_Error != "";
        ErrorDate = IsErrorPending ? DateTime.Now : (DateTime?)null;
      }
    }

    [XmlIgnore]
    public DateTime? ErrorDate { get; set; }

    [XmlAttribute("ErrorDate")]
    public string ErrorDateText
    {
      get { return ToXmlDate(ErrorDate); }
      set { ErrorDate = FromXmlDate(value); }
    }

    [XmlAttribute]
    public bool IsErrorPending { get; set; }

    /// <summary>Bytes of the local file on disk.</summary>
    [XmlIgnore]
    public long DownloadSize
    {
      get
      {
        string path = Path.Combine(Statics.LocalCachePath, LocalFile);
        return LocalFile != "" && File.Exists(path) ? new FileInfo(path).Length : 0;
      }
    }

    /// <summary>Progress of the download in percent, 100 when it is ready.</summary>
    [XmlIgnore]
    public float Progress
    {
      get
      {
        if (State == QuaneVelEnumUpdateInfoDownloadState.eReady)
        {
          return 100;
        }
        return LocalFileSize > 0 ? Math.Min(100, DownloadSize * 100f / LocalFileSize) : 0;
      }
    }

    public void SetLocalFile(string localfile, long size)
    {
      LocalFile = localfile;
      LocalFileSize = size;
    }

    /// <summary>Changes the state; with clearerror set, a pending error is cleared.</summary>
    public void SetState(QuaneVelEnumUpdateInfoDownloadState state, bool clearerror)
    {
      State = state;
      if (clearerror)
      {
        Error = "";
      }
    }

    /// <summary>Writes the file that holds this record.</summary>
    public void SaveChanges()
    {
      clsData node = this;
      while (node.Parent != null)
      {
        node = node.Parent;
      }
      ((clsDataFileBase)node).SaveDataToFile(true);
    }
  }
}
