namespace rendavel
{
    partial class settings_Form
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(settings_Form));
            this.save_button = new System.Windows.Forms.Button();
            this.cancel_button = new System.Windows.Forms.Button();
            this.uart_groupBox = new System.Windows.Forms.GroupBox();
            this.uart_baudrate_comboBox = new System.Windows.Forms.ComboBox();
            this.uart_name_comboBox = new System.Windows.Forms.ComboBox();
            this.uart_baudrate_label = new System.Windows.Forms.Label();
            this.uart_name_label = new System.Windows.Forms.Label();
            this.configuration_file_name_groupBox = new System.Windows.Forms.GroupBox();
            this.configuration_file_name_button = new System.Windows.Forms.Button();
            this.configuration_file_name_label = new System.Windows.Forms.Label();
            this.configuration_file_openFileDialog = new System.Windows.Forms.OpenFileDialog();
            this.uart_groupBox.SuspendLayout();
            this.configuration_file_name_groupBox.SuspendLayout();
            this.SuspendLayout();
            // 
            // save_button
            // 
            this.save_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.save_button.Location = new System.Drawing.Point(116, 146);
            this.save_button.Name = "save_button";
            this.save_button.Size = new System.Drawing.Size(75, 23);
            this.save_button.TabIndex = 0;
            this.save_button.Text = "Сохранить";
            this.save_button.UseVisualStyleBackColor = true;
            this.save_button.Click += new System.EventHandler(this.save_button_Click);
            // 
            // cancel_button
            // 
            this.cancel_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.cancel_button.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cancel_button.Location = new System.Drawing.Point(197, 146);
            this.cancel_button.Name = "cancel_button";
            this.cancel_button.Size = new System.Drawing.Size(75, 23);
            this.cancel_button.TabIndex = 1;
            this.cancel_button.Text = "Отмена";
            this.cancel_button.UseVisualStyleBackColor = true;
            this.cancel_button.Click += new System.EventHandler(this.cancel_button_Click);
            // 
            // uart_groupBox
            // 
            this.uart_groupBox.Controls.Add(this.uart_baudrate_comboBox);
            this.uart_groupBox.Controls.Add(this.uart_name_comboBox);
            this.uart_groupBox.Controls.Add(this.uart_baudrate_label);
            this.uart_groupBox.Controls.Add(this.uart_name_label);
            this.uart_groupBox.Location = new System.Drawing.Point(12, 12);
            this.uart_groupBox.Name = "uart_groupBox";
            this.uart_groupBox.Size = new System.Drawing.Size(260, 50);
            this.uart_groupBox.TabIndex = 2;
            this.uart_groupBox.TabStop = false;
            this.uart_groupBox.Text = "Последовательный порт:";
            // 
            // uart_baudrate_comboBox
            // 
            this.uart_baudrate_comboBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::rendavel.Properties.Settings.Default, "uart_baudrate", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.uart_baudrate_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uart_baudrate_comboBox.FormattingEnabled = true;
            this.uart_baudrate_comboBox.Items.AddRange(new object[] {
            "1200",
            "2400",
            "4800",
            "9600",
            "19200",
            "38400",
            "57600",
            "115200",
            "230400",
            "460800",
            "921600"});
            this.uart_baudrate_comboBox.Location = new System.Drawing.Point(194, 19);
            this.uart_baudrate_comboBox.MaxDropDownItems = 10;
            this.uart_baudrate_comboBox.Name = "uart_baudrate_comboBox";
            this.uart_baudrate_comboBox.Size = new System.Drawing.Size(60, 21);
            this.uart_baudrate_comboBox.TabIndex = 3;
            this.uart_baudrate_comboBox.Text = global::rendavel.Properties.Settings.Default.uart_baudrate;
            this.uart_baudrate_comboBox.Visible = false;
            // 
            // uart_name_comboBox
            // 
            this.uart_name_comboBox.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::rendavel.Properties.Settings.Default, "uart_name", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.uart_name_comboBox.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.uart_name_comboBox.FormattingEnabled = true;
            this.uart_name_comboBox.Location = new System.Drawing.Point(44, 19);
            this.uart_name_comboBox.MaxDropDownItems = 10;
            this.uart_name_comboBox.Name = "uart_name_comboBox";
            this.uart_name_comboBox.Size = new System.Drawing.Size(60, 21);
            this.uart_name_comboBox.TabIndex = 2;
            this.uart_name_comboBox.Text = global::rendavel.Properties.Settings.Default.uart_name;
            // 
            // uart_baudrate_label
            // 
            this.uart_baudrate_label.AutoSize = true;
            this.uart_baudrate_label.Location = new System.Drawing.Point(130, 22);
            this.uart_baudrate_label.Name = "uart_baudrate_label";
            this.uart_baudrate_label.Size = new System.Drawing.Size(58, 13);
            this.uart_baudrate_label.TabIndex = 1;
            this.uart_baudrate_label.Text = "Скорость:";
            this.uart_baudrate_label.Visible = false;
            // 
            // uart_name_label
            // 
            this.uart_name_label.AutoSize = true;
            this.uart_name_label.Location = new System.Drawing.Point(6, 22);
            this.uart_name_label.Name = "uart_name_label";
            this.uart_name_label.Size = new System.Drawing.Size(32, 13);
            this.uart_name_label.TabIndex = 0;
            this.uart_name_label.Text = "Имя:";
            // 
            // configuration_file_name_groupBox
            // 
            this.configuration_file_name_groupBox.Controls.Add(this.configuration_file_name_button);
            this.configuration_file_name_groupBox.Controls.Add(this.configuration_file_name_label);
            this.configuration_file_name_groupBox.Location = new System.Drawing.Point(12, 68);
            this.configuration_file_name_groupBox.Name = "configuration_file_name_groupBox";
            this.configuration_file_name_groupBox.Size = new System.Drawing.Size(260, 65);
            this.configuration_file_name_groupBox.TabIndex = 3;
            this.configuration_file_name_groupBox.TabStop = false;
            this.configuration_file_name_groupBox.Text = "Файл с настройками для обновления:";
            // 
            // configuration_file_name_button
            // 
            this.configuration_file_name_button.Location = new System.Drawing.Point(179, 36);
            this.configuration_file_name_button.Name = "configuration_file_name_button";
            this.configuration_file_name_button.Size = new System.Drawing.Size(75, 23);
            this.configuration_file_name_button.TabIndex = 1;
            this.configuration_file_name_button.Text = "Выбрать";
            this.configuration_file_name_button.UseVisualStyleBackColor = true;
            this.configuration_file_name_button.Click += new System.EventHandler(this.configuration_file_name_button_Click);
            // 
            // configuration_file_name_label
            // 
            this.configuration_file_name_label.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left) 
            | System.Windows.Forms.AnchorStyles.Right)));
            this.configuration_file_name_label.AutoEllipsis = true;
            this.configuration_file_name_label.DataBindings.Add(new System.Windows.Forms.Binding("Text", global::rendavel.Properties.Settings.Default, "configuration_file_name", true, System.Windows.Forms.DataSourceUpdateMode.OnPropertyChanged));
            this.configuration_file_name_label.Location = new System.Drawing.Point(6, 16);
            this.configuration_file_name_label.Name = "configuration_file_name_label";
            this.configuration_file_name_label.Size = new System.Drawing.Size(248, 13);
            this.configuration_file_name_label.TabIndex = 0;
            this.configuration_file_name_label.Text = global::rendavel.Properties.Settings.Default.configuration_file_name;
            // 
            // configuration_file_openFileDialog
            // 
            this.configuration_file_openFileDialog.Filter = "BLE config|*.ble_config.xml";
            this.configuration_file_openFileDialog.SupportMultiDottedExtensions = true;
            // 
            // settings_Form
            // 
            this.AcceptButton = this.save_button;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cancel_button;
            this.ClientSize = new System.Drawing.Size(284, 181);
            this.Controls.Add(this.configuration_file_name_groupBox);
            this.Controls.Add(this.uart_groupBox);
            this.Controls.Add(this.cancel_button);
            this.Controls.Add(this.save_button);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "settings_Form";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Настройки";
            this.uart_groupBox.ResumeLayout(false);
            this.uart_groupBox.PerformLayout();
            this.configuration_file_name_groupBox.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button save_button;
        private System.Windows.Forms.Button cancel_button;
        private System.Windows.Forms.GroupBox uart_groupBox;
        private System.Windows.Forms.ComboBox uart_baudrate_comboBox;
        private System.Windows.Forms.ComboBox uart_name_comboBox;
        private System.Windows.Forms.Label uart_baudrate_label;
        private System.Windows.Forms.Label uart_name_label;
        private System.Windows.Forms.GroupBox configuration_file_name_groupBox;
        private System.Windows.Forms.Button configuration_file_name_button;
        private System.Windows.Forms.Label configuration_file_name_label;
        private System.Windows.Forms.OpenFileDialog configuration_file_openFileDialog;
    }
}
