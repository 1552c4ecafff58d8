using System;
using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;
using PWBO.UpdateManager.Serializer.Classes.General;
using PWID.Exceptions;
using PWID.Interfaces;

namespace PWBO.UpdateManager.Serializer.Classes.Data.DataFile
{
  /// <summary>Base of the update files: a .pwupd file is the XML form of one of them.</summary>
  public abstract class clsDataFileBase : clsData
  {
    /// <summary>Name of the file in the local cache.</summary>
    [XmlIgnore]
    public string Filename { get; set; }

    /// <summary>Writes the file into Statics.LocalCachePath, or to filepath when one is given.</summary>
    public void SaveDataToFile(bool createpath, string filepath = null)
    {
      if (filepath == null)
      {
        filepath = Path.Combine(Statics.LocalCachePath, Filename);
      }
      if (createpath)
      {
        Directory.CreateDirectory(Path.GetDirectoryName(filepath));
      }
      lock (this)
      {
        using (FileStream fs = File.Create(filepath))
        {
          new XmlSerializer(GetType()).Serialize(fs, this);
        }
      }
    }

    public static T FactoryLoadFromFile<T>(string filepath) where T : clsDataFileBase
    {
      using (FileStream fs = File.OpenRead(filepath))
      {
        T file = Deserialize<T>(fs);
        file.Filename = Path.GetFileName(filepath);
        return file;
      }
    }

    /// <summary>Loads the file from the server; with a certificate only from a server that presents it.</summary>
    public static T FactoryLoadFromServer<T>(string address, clsCertificate certificate) where T : clsDataFileBase
    {
      clsHttpRequestResult result = clsHttpHelper.Request(new Uri(address), "GET", null, null, certificate, null);
      if (result.Exception != null)
      {
        throw result.Exception;
      }
      using (MemoryStream ms = new MemoryStream(result.Data))
      {
        return Deserialize<T>(ms);
      }
    }

    /// <summary>
    /// For each TItem of the container, loads the TFile that the item's file address names and moves
    /// its items into the item. With a window, the progress runs from progress over range and a
    /// cancellation stops the load. With recorderror set, a failing entry records its error in its own
    /// local state and the others go on; otherwise the error is thrown.
    /// </summary>
    public static void FactoryLoadSubStructureFromServer<TItem, TFile>(clsData container, IQuaneVelWindow1 window, float progress, float range, bool recorderror, clsCertificate certificate)
      where TItem : clsData, new()
      where TFile : clsDataFileBase
    {
      IList<TItem> items = container.GetItems<TItem>();
      for (int i = 0; i < items.Count; i++)
      {
        string address = items[i].GetItem<clsDataItemFile>(true).Address;
        if (window != null)
        {
          window.BeginProgress(progress + range * i / items.Count, "Load <" + address + ">");
          if (window.ProgressCancellationToken.IsCancellationRequested)
          {
            throw new QuaneVelExceptionUserCancel();
          }
        }
        try
        {
          TFile file = FactoryLoadFromServer<TFile>(address, certificate);
          foreach (clsData item in file.Items)
          {
            items[i].AddItem(item);
          }
        }
        catch (Exception excep) when (recorderror)
        {
          items[i].GetItem<clsDataItemLocalState>(true).SetException(new Exception("Failed to load: <" + address + "> Error: " + excep.Message));
        }
      }
    }

    private static T Deserialize<T>(Stream stream) where T : clsDataFileBase
    {
      T file = (T)new XmlSerializer(typeof(T)).Deserialize(stream);
      file.SetParents();
      return file;
    }
  }

  /// <summary>The server file: the list of server entries, cached as quanevel.pwupd.</summary>
  [XmlRoot("UpdateServer")]
  public class clsDataFileServer : clsDataFileBase
  {
    public clsDataFileServer()
    {
      Filename = "quanevel.pwupd";
    }

    [XmlAttribute]
    public string FileVersion { get; set; }

    /// <summary>The server file names this attribute RquiredQuaneVelVersion.</summary>
    [XmlAttribute("RquiredQuaneVelVersion")]
    public string RequiredQuaneVelVersion { get; set; }
  }

  /// <summary>The download list of one server entry.</summary>
  [XmlRoot("DownloadList")]
  public class clsDataFileDownloadItem : clsDataFileBase { }

  /// <summary>The install description of one download item.</summary>
  [XmlRoot("InstallDescription")]
  public class clsDataFileInstallItem : clsDataFileBase { }

  /// <summary>The local install record of one download item, cached as &lt;id&gt;.pwupd.</summary>
  [XmlRoot("LocalInstall")]
  public class clsDataFileLocalInstallItem : clsDataFileBase { }
}
