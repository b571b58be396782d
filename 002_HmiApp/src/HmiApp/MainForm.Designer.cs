namespace HmiApp
{
    partial class MainForm
    {
        /// <summary>
        /// 必要なデザイナー変数です。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Timer timUpdate;
        private System.Windows.Forms.RadioButton rdoSwitch_0;
        private System.Windows.Forms.RadioButton rdoSwitch_1;
        private System.Windows.Forms.Label lblSwitch0;
        private System.Windows.Forms.Label lblSwitch1;
        private System.Windows.Forms.Label lblLed0;
        private System.Windows.Forms.RadioButton rdoLight_0;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Button cmdExit;
        private System.Windows.Forms.RadioButton rdoLight_1;
        private System.Windows.Forms.Label lblLed1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.CheckBox chkDispBtn;

        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        /// <param name="disposing">マネージド リソースを破棄する場合は true を指定し、その他の場合は false を指定します。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows フォーム デザイナーで生成されたコード

        /// <summary>
        /// デザイナー サポートに必要なメソッドです。このメソッドの内容を
        /// コード エディターで変更しないでください。
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.timUpdate = new System.Windows.Forms.Timer(this.components);
            this.rdoSwitch_0 = new System.Windows.Forms.RadioButton();
            this.rdoSwitch_1 = new System.Windows.Forms.RadioButton();
            this.lblSwitch0 = new System.Windows.Forms.Label();
            this.lblSwitch1 = new System.Windows.Forms.Label();
            this.lblLed0 = new System.Windows.Forms.Label();
            this.rdoLight_0 = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.rdoLight_1 = new System.Windows.Forms.RadioButton();
            this.lblLed1 = new System.Windows.Forms.Label();
            this.cmdExit = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.chkDispBtn = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // timUpdate
            // 
            this.timUpdate.Tick += new System.EventHandler(this.timUpdate_Tick);
            // 
            // rdoSwitch_0
            // 
            this.rdoSwitch_0.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdoSwitch_0.AutoCheck = false;
            this.rdoSwitch_0.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdoSwitch_0.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.rdoSwitch_0.FlatAppearance.CheckedBackColor = System.Drawing.Color.Red;
            this.rdoSwitch_0.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rdoSwitch_0.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.rdoSwitch_0.ForeColor = System.Drawing.Color.White;
            this.rdoSwitch_0.Location = new System.Drawing.Point(84, 143);
            this.rdoSwitch_0.Name = "rdoSwitch_0";
            this.rdoSwitch_0.Size = new System.Drawing.Size(230, 76);
            this.rdoSwitch_0.TabIndex = 3;
            this.rdoSwitch_0.Text = "Switch 0";
            this.rdoSwitch_0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdoSwitch_0.UseVisualStyleBackColor = true;
            // 
            // rdoSwitch_1
            // 
            this.rdoSwitch_1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdoSwitch_1.AutoCheck = false;
            this.rdoSwitch_1.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdoSwitch_1.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.rdoSwitch_1.FlatAppearance.CheckedBackColor = System.Drawing.Color.Red;
            this.rdoSwitch_1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rdoSwitch_1.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.rdoSwitch_1.ForeColor = System.Drawing.Color.White;
            this.rdoSwitch_1.Location = new System.Drawing.Point(84, 331);
            this.rdoSwitch_1.Name = "rdoSwitch_1";
            this.rdoSwitch_1.Size = new System.Drawing.Size(230, 76);
            this.rdoSwitch_1.TabIndex = 4;
            this.rdoSwitch_1.Text = "Switch 1";
            this.rdoSwitch_1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdoSwitch_1.UseVisualStyleBackColor = true;
            // 
            // lblSwitch0
            // 
            this.lblSwitch0.AutoSize = true;
            this.lblSwitch0.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblSwitch0.Location = new System.Drawing.Point(76, 92);
            this.lblSwitch0.Name = "lblSwitch0";
            this.lblSwitch0.Size = new System.Drawing.Size(186, 48);
            this.lblSwitch0.TabIndex = 5;
            this.lblSwitch0.Text = "Switch0";
            // 
            // lblSwitch1
            // 
            this.lblSwitch1.AutoSize = true;
            this.lblSwitch1.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblSwitch1.Location = new System.Drawing.Point(76, 280);
            this.lblSwitch1.Name = "lblSwitch1";
            this.lblSwitch1.Size = new System.Drawing.Size(186, 48);
            this.lblSwitch1.TabIndex = 6;
            this.lblSwitch1.Text = "Switch1";
            // 
            // lblLed0
            // 
            this.lblLed0.AutoSize = true;
            this.lblLed0.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblLed0.Location = new System.Drawing.Point(89, 183);
            this.lblLed0.Name = "lblLed0";
            this.lblLed0.Size = new System.Drawing.Size(132, 48);
            this.lblLed0.TabIndex = 8;
            this.lblLed0.Text = "LED0";
            // 
            // rdoLight_0
            // 
            this.rdoLight_0.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdoLight_0.AutoCheck = false;
            this.rdoLight_0.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdoLight_0.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.rdoLight_0.FlatAppearance.CheckedBackColor = System.Drawing.Color.Red;
            this.rdoLight_0.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rdoLight_0.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.rdoLight_0.ForeColor = System.Drawing.Color.White;
            this.rdoLight_0.Location = new System.Drawing.Point(97, 235);
            this.rdoLight_0.Name = "rdoLight_0";
            this.rdoLight_0.Size = new System.Drawing.Size(230, 76);
            this.rdoLight_0.TabIndex = 9;
            this.rdoLight_0.Text = "Light 0";
            this.rdoLight_0.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdoLight_0.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox1.Controls.Add(this.rdoSwitch_1);
            this.groupBox1.Controls.Add(this.rdoSwitch_0);
            this.groupBox1.Controls.Add(this.lblSwitch1);
            this.groupBox1.Controls.Add(this.lblSwitch0);
            this.groupBox1.Font = new System.Drawing.Font("MS UI Gothic", 48F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBox1.Location = new System.Drawing.Point(12, 12);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(412, 458);
            this.groupBox1.TabIndex = 10;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "入力(スイッチ)";
            // 
            // groupBox2
            // 
            this.groupBox2.BackColor = System.Drawing.SystemColors.Control;
            this.groupBox2.Controls.Add(this.rdoLight_1);
            this.groupBox2.Controls.Add(this.lblLed1);
            this.groupBox2.Controls.Add(this.rdoLight_0);
            this.groupBox2.Controls.Add(this.lblLed0);
            this.groupBox2.Font = new System.Drawing.Font("MS UI Gothic", 48F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBox2.ForeColor = System.Drawing.SystemColors.ControlText;
            this.groupBox2.Location = new System.Drawing.Point(462, 12);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(412, 700);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "出力(LED)";
            // 
            // rdoLight_1
            // 
            this.rdoLight_1.Appearance = System.Windows.Forms.Appearance.Button;
            this.rdoLight_1.AutoCheck = false;
            this.rdoLight_1.CheckAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdoLight_1.FlatAppearance.BorderColor = System.Drawing.Color.Gray;
            this.rdoLight_1.FlatAppearance.CheckedBackColor = System.Drawing.Color.Red;
            this.rdoLight_1.FlatStyle = System.Windows.Forms.FlatStyle.Flat;
            this.rdoLight_1.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.rdoLight_1.ForeColor = System.Drawing.Color.White;
            this.rdoLight_1.Location = new System.Drawing.Point(97, 574);
            this.rdoLight_1.Name = "rdoLight_1";
            this.rdoLight_1.Size = new System.Drawing.Size(230, 76);
            this.rdoLight_1.TabIndex = 11;
            this.rdoLight_1.Text = "Light 1";
            this.rdoLight_1.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.rdoLight_1.UseVisualStyleBackColor = true;
            this.rdoLight_1.CheckedChanged += new System.EventHandler(this.rdoLight_1_CheckedChanged);
            // 
            // lblLed1
            // 
            this.lblLed1.AutoSize = true;
            this.lblLed1.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.lblLed1.Location = new System.Drawing.Point(89, 522);
            this.lblLed1.Name = "lblLed1";
            this.lblLed1.Size = new System.Drawing.Size(132, 48);
            this.lblLed1.TabIndex = 10;
            this.lblLed1.Text = "LED1";
            // 
            // cmdExit
            // 
            this.cmdExit.Font = new System.Drawing.Font("MS UI Gothic", 20.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmdExit.Location = new System.Drawing.Point(707, 735);
            this.cmdExit.Name = "cmdExit";
            this.cmdExit.Size = new System.Drawing.Size(167, 44);
            this.cmdExit.TabIndex = 12;
            this.cmdExit.Text = "終了";
            this.cmdExit.UseVisualStyleBackColor = true;
            this.cmdExit.Click += new System.EventHandler(this.cmdExit_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.chkDispBtn);
            this.groupBox3.Font = new System.Drawing.Font("MS UI Gothic", 48F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.groupBox3.Location = new System.Drawing.Point(12, 498);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(412, 214);
            this.groupBox3.TabIndex = 13;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "LED 1 操作";
            // 
            // chkDispBtn
            // 
            this.chkDispBtn.Appearance = System.Windows.Forms.Appearance.Button;
            this.chkDispBtn.FlatStyle = System.Windows.Forms.FlatStyle.Popup;
            this.chkDispBtn.Font = new System.Drawing.Font("MS UI Gothic", 36F, System.Drawing.FontStyle.Bold);
            this.chkDispBtn.ForeColor = System.Drawing.Color.White;
            this.chkDispBtn.Location = new System.Drawing.Point(84, 88);
            this.chkDispBtn.Name = "chkDispBtn";
            this.chkDispBtn.Size = new System.Drawing.Size(230, 76);
            this.chkDispBtn.TabIndex = 14;
            this.chkDispBtn.Text = "DispBt";
            this.chkDispBtn.TextAlign = System.Drawing.ContentAlignment.MiddleCenter;
            this.chkDispBtn.UseVisualStyleBackColor = true;
            this.chkDispBtn.CheckedChanged += new System.EventHandler(this.chkDispBtn_CheckedChanged);
            // 
            // MainForm
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(890, 791);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.cmdExit);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Name = "MainForm";
            this.Text = "入出力確認";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.MainForm_FormClosed);
            this.Load += new System.EventHandler(this.MainForm_Load);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion
    }
}
