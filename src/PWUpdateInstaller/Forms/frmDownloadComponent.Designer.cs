namespace PWUpdateInstaller.Forms
{
    partial class frmDownloadComponent
    {
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblComponent = new System.Windows.Forms.Label();
            this.btCancel = new System.Windows.Forms.Button();
            this.prgBar = new System.Windows.Forms.ProgressBar();
            this.SuspendLayout();
            // 
            // lblComponent
            // 
            this.lblComponent.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(0)));
            this.lblComponent.Location = new System.Drawing.Point(7, 0);
            this.lblComponent.Name = "lblComponent";
            this.lblComponent.Size = new System.Drawing.Size(346, 32);
            this.lblComponent.TabIndex = 15;
            this.lblComponent.Text = "Downloading <%s1>";
            this.lblComponent.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            // 
            // btCancel
            // 
            this.btCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btCancel.Location = new System.Drawing.Point(265, 59);
            this.btCancel.Name = "btCancel";
            this.btCancel.Size = new System.Drawing.Size(88, 25);
            this.btCancel.TabIndex = 17;
            this.btCancel.Text = "&Cancel";
            this.btCancel.UseVisualStyleBackColor = true;
            // 
            // prgBar
            // 
            this.prgBar.Location = new System.Drawing.Point(10, 35);
            this.prgBar.Name = "prgBar";
            this.prgBar.Size = new System.Drawing.Size(343, 18);
            this.prgBar.TabIndex = 18;
            // 
            // frmDownloadComponent
            // 
            this.AcceptButton = this.btCancel;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btCancel;
            this.ClientSize = new System.Drawing.Size(357, 88);
            this.ControlBox = false;
            this.Controls.Add(this.prgBar);
            this.Controls.Add(this.btCancel);
            this.Controls.Add(this.lblComponent);
            this.Name = "frmDownloadComponent";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Component download";
            this.ResumeLayout(false);

        }

        #endregion

        internal System.Windows.Forms.Label lblComponent;
        private System.Windows.Forms.Button btCancel;
        private System.Windows.Forms.ProgressBar prgBar;
    }
}
