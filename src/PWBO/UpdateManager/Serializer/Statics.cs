namespace PWBO.UpdateManager.Serializer
{
  /// <summary>Paths that the update manager sets before any file is read or written.</summary>
  public static class Statics
  {
    /// <summary>Folder of the local cache: the server file, the install records and the packages.</summary>
    public static string LocalCachePath { get; set; }

    /// <summary>Folder of the XML schemas of the update files.</summary>
    public static string XsdPath { get; set; }
  }
}
