using System.Drawing;
using System.IO;
using System.Xml.Serialization;

namespace PWBO.UpdateManager.Serializer.Classes.Data.DataItem
{
  /// <summary>
  /// A catalogue node of a DTM: the strings that describe its device type, its icon and device
  /// bitmap kept as image bytes, its protocols and its device type information.
  /// </summary>
  public class clsDataItemCatalogueNode : clsData
  {
    [XmlAttribute] public string Name { get; set; }
    [XmlAttribute] public string Vendor { get; set; }
    [XmlAttribute] public string Group { get; set; }
    [XmlAttribute] public string Description { get; set; }
    [XmlAttribute] public string DTMId { get; set; }
    [XmlAttribute] public string DTMVersion { get; set; }
    [XmlAttribute] public string DTMVersionDate { get; set; }
    [XmlAttribute] public string DeviceTypeId { get; set; }
    [XmlAttribute] public string DeviceTypeVersion { get; set; }
    [XmlAttribute] public string DeviceTypeVersionDate { get; set; }
    [XmlAttribute] public string ProgId { get; set; }
    [XmlAttribute] public string DtmRootPath { get; set; }
    [XmlAttribute] public string SpecVersion { get; set; }

    /// <summary>Bytes of the device icon (.ico).</summary>
    [XmlElement("Icon")]
    public byte[] IconData { get; set; }

    /// <summary>Bytes of the device bitmap.</summary>
    [XmlElement("DeviceBitmap")]
    public byte[] DeviceBitmapData { get; set; }

    [XmlIgnore]
    public Icon Icon
    {
      get { return IconData == null ? null : new Icon(new MemoryStream(IconData)); }
    }

    [XmlIgnore]
    public Bitmap DeviceBitmap
    {
      get { return DeviceBitmapData == null ? null : new Bitmap(new MemoryStream(DeviceBitmapData)); }
    }
  }

  public abstract class clsDataItemProtocol : clsData
  {
    [XmlAttribute]
    public string Id { get; set; }

    [XmlAttribute]
    public string Name { get; set; }
  }

  public class clsDataItemRequiredProtocol : clsDataItemProtocol { }

  public class clsDataItemSupportedProtocol : clsDataItemProtocol { }

  /// <summary>Identification data of the device type for one protocol.</summary>
  public class clsDataItemDeviceTypeInformation : clsData
  {
    [XmlAttribute]
    public string ProtocolId { get; set; }

    [XmlText]
    public string Data { get; set; }

    public object GetData()
    {
      return Data;
    }
  }
}
