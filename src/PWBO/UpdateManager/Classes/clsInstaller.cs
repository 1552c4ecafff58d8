/*
 * Hands a finished download to the external PWUpdateInstaller.Exe, which must sit next to the
 * running program. Start checks that the installer and the downloaded file both exist, then
 * launches the installer with the path of the item's .pwupd description and returns without
 * waiting. Any failure is stored as the item's error, saved and announced.
 */
using System;

using PWBO.UpdateManager.Serializer.Classes.Data.DataItem;
using PWBO.UpdateManager.Serializer.Classes.Data.DataFile;
using PWBO.UpdateManager.Classes.General;

using PWID.Enumerations;
using PWID.Exceptions;

using PWUtil5;
using System.Windows.Forms;
using System.IO;

namespace PWBO.UpdateManager.Classes
{
  internal class clsInstaller: clsBase
  {

    private clsDataItemDownloadItem m_DownloadItem;
    private clsUpdateInfoItem m_InfoItem;
    private clsDataItemLocalInstallItem m_LocalInstallItem;


    public clsInstaller(clsUpdateInfoItem infoitem)
    {
      m_InfoItem = infoitem;
      m_DownloadItem = infoitem.DownloadItem;
      m_LocalInstallItem = infoitem.LocalInstallItem;
    }


    public void Start()
    {
      try
      {
        string localfile = Path.Combine(m_InfoItem.UpdateManager.LocalCachePath, m_LocalInstallItem.LocalFile);

        string installer_exe = Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "PWUpdateInstaller.Exe");

        if (!File.Exists(installer_exe))
        {
          throw new QuaneVelException("File <" + installer_exe + "> not found.");
        }
        if (!File.Exists(localfile))
        {
          throw new QuaneVelException("File <" + localfile + "> not found.");
        }

        // The .pwupd path is the file clsUpdateInfoItem loads the local install item from. Execute
        // does not wait here, so its exit code of 0 is not used.
        clsProcessTools.Execute(installer_exe, "/UPDATEDESCRIPTION \"" + Path.Combine(m_InfoItem.UpdateManager.LocalCachePath, m_LocalInstallItem.Id + ".pwupd") + "\"");
      }
      catch (Exception ex)
      {
        m_LocalInstallItem.Error = ex.Message;
        m_LocalInstallItem.SaveChanges();
        m_InfoItem.TriggerStateProgressChange();
      }
    }

  }
}
