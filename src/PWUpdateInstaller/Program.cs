/*
 * Loads a cached local install record, checks that the package it names sits in the same cache
 * folder, and hands that package to clsProcessTools.Execute, whose result becomes the process exit
 * code. Exit code 2 means a bad command line and 1 means any failure while loading or starting.
 */
using System;
using System.IO;
using PWBO.UpdateManager.Classes.General;
using PWBO.UpdateManager.Serializer;
using PWBO.UpdateManager.Serializer.Classes.Data.DataFile;
using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;

namespace PWUpdateInstaller
{
  /// <summary>
  /// PWUpdateInstaller.Exe /UPDATEDESCRIPTION "&lt;cache&gt;/&lt;id&gt;.pwupd": runs the package that the
  /// local install record names, with administrator rights, and exits with the package's exit code.
  /// </summary>
  internal static class Program
  {
    [STAThread]
    private static int Main(string[] args)
    {
      int index = Array.FindIndex(args, arg => string.Equals(arg, "/UPDATEDESCRIPTION", StringComparison.OrdinalIgnoreCase));
      // "/UPDATEDESCRIPTION" as the last argument gives index + 1 == args.Length, so a missing
      // path gets the usage message.
      if (index < 0 || index + 1 >= args.Length)
      {
        Console.Error.WriteLine("Usage: PWUpdateInstaller.Exe /UPDATEDESCRIPTION \"<cache>/<id>.pwupd\"");
        return 2;
      }
      try
      {
        string description = Path.GetFullPath(args[index + 1]);
        // The package path below resolves against this folder.
        Statics.LocalCachePath = Path.GetDirectoryName(description);
        // If the file holds no record, GetItem adds an empty one, whose empty LocalFile then
        // throws FileNotFoundException.
        clsDataItemLocalInstallItem record = clsDataFileBase.FactoryLoadFromFile<clsDataFileLocalInstallItem>(description).GetItem<clsDataItemLocalInstallItem>(true);
        string package = Path.Combine(Statics.LocalCachePath, record.LocalFile);
        if (record.LocalFile == "" || !File.Exists(package))
        {
          throw new FileNotFoundException("File <" + package + "> not found.");
        }
        return clsProcessTools.Execute(package, null, null, false, true, true);
      }
      catch (Exception excep)
      {
        Console.Error.WriteLine(excep.Message);
        return 1;
      }
    }
  }
}
