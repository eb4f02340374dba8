/*
 * Lays out the certificate install dialog: a file path box with a browse button, a store checkbox,
 * an install button that starts disabled, and an exit button that Escape also triggers through
 * CancelButton. The handlers wired here live in the other half of this partial class.
 */
namespace EvmeDex.Ui.Enroll {
    partial class CertificateInstallerForm {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing) {
            // Disposes child components only on explicit disposal; a finalizer call passes false
            // and must not touch other managed objects.
            if (disposing && components != null) {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent() {
            this.btnSelectCert = new System.Windows.Forms.Button();
            this.tbxCertFileName = new System.Windows.Forms.TextBox();
            this.cbxUseLocalMachineStore = new System.Windows.Forms.CheckBox();
            this.lblCertFileName = new System.Windows.Forms.Label();
            this.btnOk = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.ofdCert = new System.Windows.Forms.OpenFileDialog();
            this.SuspendLayout();
            // 
            // btnSelectCert
            // 
            this.btnSelectCert.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnSelectCert.Location = new System.Drawing.Point(438, 23);
            this.btnSelectCert.Name = "btnSelectCert";
            this.btnSelectCert.Size = new System.Drawing.Size(24, 23);
            this.btnSelectCert.TabIndex = 2;
            this.btnSelectCert.Text = "...";
            this.btnSelectCert.UseVisualStyleBackColor = true;
            this.btnSelectCert.Click += new System.EventHandler(this.btnSelectCert_Click);
            // 
            // tbxCertFileName
            // 
            this.tbxCertFileName.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.tbxCertFileName.Location = new System.Drawing.Point(15, 25);
            this.tbxCertFileName.Name = "tbxCertFileName";
            this.tbxCertFileName.Size = new System.Drawing.Size(420, 20);
            this.tbxCertFileName.TabIndex = 1;
            this.tbxCertFileName.TextChanged += new System.EventHandler(this.tbxCertFileName_TextChanged);
            // 
            // cbxUseLocalMachineStore
            // 
            this.cbxUseLocalMachineStore.AutoSize = true;
            this.cbxUseLocalMachineStore.Location = new System.Drawing.Point(15, 51);
            this.cbxUseLocalMachineStore.Name = "cbxUseLocalMachineStore";
            this.cbxUseLocalMachineStore.Size = new System.Drawing.Size(416, 17);
            this.cbxUseLocalMachineStore.TabIndex = 3;
            this.cbxUseLocalMachineStore.Text = "Использовать хранилище компьютера (необходимы права администратора)";
            this.cbxUseLocalMachineStore.UseVisualStyleBackColor = true;
            // 
            // lblCertFileName
            // 
            this.lblCertFileName.AutoSize = true;
            this.lblCertFileName.Location = new System.Drawing.Point(12, 9);
            this.lblCertFileName.Name = "lblCertFileName";
            this.lblCertFileName.Size = new System.Drawing.Size(136, 13);
            this.lblCertFileName.TabIndex = 8;
            this.lblCertFileName.Text = "Имя файла сертификата:";
            // 
            // btnOk
            // 
            this.btnOk.Enabled = false;
            this.btnOk.Location = new System.Drawing.Point(306, 87);
            this.btnOk.Name = "btnOk";
            this.btnOk.Size = new System.Drawing.Size(75, 23);
            this.btnOk.TabIndex = 10;
            this.btnOk.Text = "Установить";
            this.btnOk.UseVisualStyleBackColor = true;
            this.btnOk.Click += new System.EventHandler(this.btnOk_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(387, 87);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 11;
            this.btnCancel.Text = "Выйти";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // ofdCert
            // 
            this.ofdCert.DefaultExt = "cer";
            this.ofdCert.Filter = "Файлы сертификатов|*.cer;*.crt|Все файлы|*.*";
            this.ofdCert.Title = "Выберите сертификат для установки";
            // 
            // CertificateInstallerForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(474, 120);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOk);
            this.Controls.Add(this.cbxUseLocalMachineStore);
            this.Controls.Add(this.btnSelectCert);
            this.Controls.Add(this.tbxCertFileName);
            this.Controls.Add(this.lblCertFileName);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "CertificateInstallerForm";
            this.Text = "Мастер Установки Сертификата";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        /// <summary>
        /// Controls created by InitializeComponent and used by the event handlers in the companion
        /// file.
        /// </summary>
        private System.Windows.Forms.Button btnSelectCert;
        private System.Windows.Forms.TextBox tbxCertFileName;
        private System.Windows.Forms.CheckBox cbxUseLocalMachineStore;
        private System.Windows.Forms.Label lblCertFileName;
        private System.Windows.Forms.Button btnOk;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.OpenFileDialog ofdCert;

    }
}
