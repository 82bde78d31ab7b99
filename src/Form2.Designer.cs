namespace WindowsFormsApplication1
{
    partial class Form2
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(Form2));
            this.browseBt = new System.Windows.Forms.Button();
            this.filenameTb = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.upgradeBt = new System.Windows.Forms.Button();
            this.progressPb = new System.Windows.Forms.ProgressBar();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.progressTimer = new System.Windows.Forms.Timer(this.components);
            this.openFileDl = new System.Windows.Forms.OpenFileDialog();
            this.statusLb = new System.Windows.Forms.Label();
            this.USBSerialPortsCB = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // browseBt
            // 
            this.browseBt.Location = new System.Drawing.Point(235, 133);
            this.browseBt.Name = "browseBt";
            this.browseBt.Size = new System.Drawing.Size(75, 23);
            this.browseBt.TabIndex = 0;
            this.browseBt.Text = "Browse";
            this.browseBt.UseVisualStyleBackColor = true;
            this.browseBt.Click += new System.EventHandler(this.browseBt_Click);
            // 
            // filenameTb
            // 
            this.filenameTb.Location = new System.Drawing.Point(108, 135);
            this.filenameTb.Name = "filenameTb";
            this.filenameTb.Size = new System.Drawing.Size(121, 20);
            this.filenameTb.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(12, 138);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 13);
            this.label1.TabIndex = 2;
            this.label1.Text = "Firmware Image";
            // 
            // upgradeBt
            // 
            this.upgradeBt.Location = new System.Drawing.Point(12, 161);
            this.upgradeBt.Name = "upgradeBt";
            this.upgradeBt.Size = new System.Drawing.Size(113, 57);
            this.upgradeBt.TabIndex = 3;
            this.upgradeBt.Text = "Upgrade Firmware";
            this.upgradeBt.UseVisualStyleBackColor = true;
            this.upgradeBt.Click += new System.EventHandler(this.upgradeBt_Click);
            // 
            // progressPb
            // 
            this.progressPb.Location = new System.Drawing.Point(12, 236);
            this.progressPb.Maximum = 9929557;
            this.progressPb.Name = "progressPb";
            this.progressPb.Size = new System.Drawing.Size(399, 23);
            this.progressPb.TabIndex = 4;
            // 
            // pictureBox1
            // 
            this.pictureBox1.BackgroundImage = ((System.Drawing.Image)(resources.GetObject("pictureBox1.BackgroundImage")));
            this.pictureBox1.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Stretch;
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(502, 55);
            this.pictureBox1.TabIndex = 6;
            this.pictureBox1.TabStop = false;
            // 
            // progressTimer
            // 
            this.progressTimer.Interval = 1000;
            this.progressTimer.Tick += new System.EventHandler(this.progressTimer_Tick);
            // 
            // openFileDl
            // 
            this.openFileDl.FileName = "openFileDialog1";
            // 
            // statusLb
            // 
            this.statusLb.AutoSize = true;
            this.statusLb.Location = new System.Drawing.Point(12, 275);
            this.statusLb.Name = "statusLb";
            this.statusLb.Size = new System.Drawing.Size(77, 13);
            this.statusLb.TabIndex = 8;
            this.statusLb.Text = "Status : Ready";
            // 
            // USBSerialPortsCB
            // 
            this.USBSerialPortsCB.FormattingEnabled = true;
            this.USBSerialPortsCB.Location = new System.Drawing.Point(108, 82);
            this.USBSerialPortsCB.Name = "USBSerialPortsCB";
            this.USBSerialPortsCB.Size = new System.Drawing.Size(121, 21);
            this.USBSerialPortsCB.TabIndex = 9;
            this.USBSerialPortsCB.DropDown += new System.EventHandler(this.USBSerialPortsCB_DropDown);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(12, 85);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(53, 13);
            this.label2.TabIndex = 10;
            this.label2.Text = "COM Port";
            // 
            // Form2
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(502, 297);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.USBSerialPortsCB);
            this.Controls.Add(this.statusLb);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.progressPb);
            this.Controls.Add(this.upgradeBt);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.filenameTb);
            this.Controls.Add(this.browseBt);
            this.Name = "Form2";
            this.StartPosition = System.Windows.Forms.FormStartPosition.Manual;
            this.Text = "R4320P Upgrade Tool";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button browseBt;
        private System.Windows.Forms.TextBox filenameTb;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button upgradeBt;
        private System.Windows.Forms.ProgressBar progressPb;
        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.Timer progressTimer;
        private System.Windows.Forms.OpenFileDialog openFileDl;
        private System.Windows.Forms.Label statusLb;
        private System.Windows.Forms.ComboBox USBSerialPortsCB;
        private System.Windows.Forms.Label label2;
    }
}
