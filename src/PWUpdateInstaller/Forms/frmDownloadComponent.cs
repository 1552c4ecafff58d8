/*
 * Runs a modal dialog that starts or resumes the download of one update item and mirrors its
 * progress, closing itself once the item reports ready. FactoryShowDialog is the only way to
 * create it: it assigns the item before ShowDialog, so OnLoad can subscribe to the update
 * manager's progress event and start the download. Progress events may arrive off the UI thread
 * and are marshalled back before touching controls. The factory returns true unless the cancel
 * button or a failed start set the canceled flag, and Dispose removes the event subscription.
 */
using System;
using System.Windows.Forms;
using PWID.Enumerations;
using PWID.Interfaces;
using PWBO.UpdateManager.Classes;
using PWUtil5;

namespace PWUpdateInstaller.Forms
{
    public partial class frmDownloadComponent : Form
    {
        #region private members

        /// <summary>
        /// Item being downloaded. It must be set before the form loads, and it is the sender
        /// matched against incoming progress events.
        /// </summary>
        private clsUpdateInfoItem m_InfoItem;
        /// <summary>
        /// Set only by the cancel button or a failed start, and read after ShowDialog returns to
        /// produce the factory's result.
        /// </summary>
        private bool m_Canceled;

        #endregion private members

        #region static members

        public static bool FactoryShowDialog(IWin32Window parent, clsUpdateInfoItem infoitem)
        {
            bool result = false;
            using (frmDownloadComponent dlg = new frmDownloadComponent())
            {
                dlg.m_InfoItem = infoitem;
                dlg.ShowDialog(parent);
                result = !dlg.m_Canceled;
            }

            return result;
        }

        #endregion static members

        #region construction and destruction
        
        private frmDownloadComponent()
        {
            InitializeComponent();
            this.btCancel.Click += new EventHandler(btCancel_Click);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
                // Detaches the handler added in OnLoad; any exception here is ignored so the rest
                // of disposal still runs.
                try
                {
                    ((IQuaneVelUpdateManager)m_InfoItem.UpdateManager).StateProgressChanged -= new EventHandler<PWID.EventArgs.QuaneVelEventBaseArgs>(UpdateManager_StateProgressChanged);
                }
                catch { }
            }
            base.Dispose(disposing);
        }

        #endregion construction and destruction

        #region events

        protected override void OnLoad(EventArgs e)
        {

            base.OnLoad(e);

            lblComponent.Text = lblComponent.Text.Replace("%s1", m_InfoItem.Name);
            // Seeds the bar with the progress already reached, so a resumed download does not
            // start visually at zero.
            prgBar.Value = (int)m_InfoItem.DownloadProgress;
            ((IQuaneVelUpdateManager)m_InfoItem.UpdateManager).StateProgressChanged += new EventHandler<PWID.EventArgs.QuaneVelEventBaseArgs>(UpdateManager_StateProgressChanged);
            bool err = false;
            try
            {
                // Begin and End are called back to back, so loading waits until the start call
                // completes; a null async result or a false from End both count as failure.
                IAsyncResult ar = m_InfoItem.UpdateManager.BeginStartResumeDownload(m_InfoItem, null, null);
                if (ar == null) err = true;
                else if(!m_InfoItem.UpdateManager.EndStartResumeDownload(ar))err = true;
            }
            catch (Exception ex) 
            {
                PWDebug.ShowException(ex);
                err = true; 
            }
            if (err)
            {
                // Marking the dialog canceled makes FactoryShowDialog return false for a failed
                // start.
                m_Canceled = true;
                this.Close();
            }
        }
        
        void btCancel_Click(object sender, EventArgs e)
        {
            m_Canceled = true;
            this.Close();
        }

        void UpdateManager_StateProgressChanged(object sender, PWID.EventArgs.QuaneVelEventBaseArgs e)
        {
            // Re-posting through BeginInvoke runs the update on the form's thread without blocking
            // the thread that raised the event.
            if (this.InvokeRequired)
            {
                this.BeginInvoke(new Action<object, PWID.EventArgs.QuaneVelEventBaseArgs>(UpdateManager_StateProgressChanged), sender, e);
                return;
            }

            // The manager may raise this event for other items, so only this dialog's item moves
            // the bar.
            if (m_InfoItem == sender)
            {
                prgBar.Value = (int)m_InfoItem.DownloadProgress;
                if (m_InfoItem.DownloadState == QuaneVelEnumUpdateInfoDownloadState.eReady)
                {
                    // Closing without setting m_Canceled makes the factory report success.
                    this.Close();
                }
            }

        }

        #endregion events
    }
}
