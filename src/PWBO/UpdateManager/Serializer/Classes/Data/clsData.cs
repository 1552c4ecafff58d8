using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml.Serialization;
using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;

namespace PWBO.UpdateManager.Serializer.Classes.Data
{
  /// <summary>
  /// Common base of the update files and their items: a node that holds child items, one XML element
  /// per item class.
  /// </summary>
  public abstract class clsData
  {
    private readonly object m_LockObject = new object();

    [XmlElement("Server", typeof(clsDataItemServer))]
    [XmlElement("DownloadItem", typeof(clsDataItemDownloadItem))]
    [XmlElement("InstallItem", typeof(clsDataItemInstallItem))]
    [XmlElement("Version", typeof(clsDataItemVersion))]
    [XmlElement("UpdateCheck", typeof(clsDataItemUpdateCheck))]
    [XmlElement("Component", typeof(clsDataItemComponent))]
    [XmlElement("Dtm", typeof(clsDataItemDtm))]
    [XmlElement("CatalogueNode", typeof(clsDataItemCatalogueNode))]
    [XmlElement("RequiredProtocol", typeof(clsDataItemRequiredProtocol))]
    [XmlElement("SupportedProtocol", typeof(clsDataItemSupportedProtocol))]
    [XmlElement("DeviceTypeInformation", typeof(clsDataItemDeviceTypeInformation))]
    [XmlElement("Description", typeof(clsDataItemDescription))]
    [XmlElement("Text", typeof(clsDataItemText))]
    [XmlElement("File", typeof(clsDataItemFile))]
    [XmlElement("Install", typeof(clsDataItemInstall))]
    [XmlElement("LocalState", typeof(clsDataItemLocalState))]
    [XmlElement("LocalInstallItem", typeof(clsDataItemLocalInstallItem))]
    public List<clsData> Items = new List<clsData>();

    /// <summary>The node that holds this one; null for a file.</summary>
    [XmlIgnore]
    public clsData Parent { get; private set; }

    /// <summary>The first child item of type T; with create set, a new one is added when none exists.</summary>
    public T GetItem<T>(bool create) where T : clsData, new()
    {
      lock (m_LockObject)
      {
        T item = Items.OfType<T>().FirstOrDefault();
        if (item == null && create)
        {
          item = new T();
          AddItem(item);
        }
        return item;
      }
    }

    public IList<T> GetItems<T>() where T : clsData
    {
      lock (m_LockObject)
      {
        return Items.OfType<T>().ToList();
      }
    }

    public void AddItem(clsData item)
    {
      lock (m_LockObject)
      {
        item.Parent = this;
        Items.Add(item);
      }
    }

    /// <summary>Removes the child items of the given type that match; all of them when match is null.</summary>
    public void DeleteItems(Type type, Predicate<clsData> match)
    {
      lock (m_LockObject)
      {
        Items.RemoveAll(item => type.IsInstanceOfType(item) && (match == null || match(item)));
      }
    }

    /// <summary>The XML text of a date and time, null for none.</summary>
    internal static string ToXmlDate(DateTime? value)
    {
      return value.HasValue ? value.Value.ToString("o", CultureInfo.InvariantCulture) : null;
    }

    internal static DateTime? FromXmlDate(string text)
    {
      return text == null ? (DateTime?)null : DateTime.Parse(text, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
    }

    /// <summary>Links every item below this node to its parent after it has been read from XML.</summary>
    internal void SetParents()
    {
      foreach (clsData item in Items)
      {
        item.Parent = this;
        item.SetParents();
      }
    }
  }
}
