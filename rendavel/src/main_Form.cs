/*
 * Runs a firmware update from one form. Start checks two settings, then a BackgroundWorker loads a
 * ble_config from the configured file, builds firmware paths from it and repeatedly calls Process
 * on a ble_updater_manager until it stops working or Stop requests cancellation. Progress crosses
 * to the UI thread through ReportProgress and is clamped into the status-bar progress bar.
 * RunWorkerCompleted shows either success or the exception the worker stored in e.Result.
 * EnableControls switches the form between its idle and running states, and the status strip is
 * refreshed from the saved settings at startup and after the settings dialog closes.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Collections.Generic;
using System.Threading;
using System.ComponentModel;

using tallelor;

namespace rendavel
{
	public class main_Form : Form
	{
		/// <summary>
		/// Localization must follow InitializeComponent, which creates the controls and sets the
		/// designer text that is overwritten here.
		/// </summary>
		public main_Form()
		{
			InitializeComponent();

			// LoadLocalization swallows any exception, so if one lookup fails, that control and
			// every control set after it keep their designer text.
			LoadLocalization();
			UpdateStatusString();
		}

		#region localization

		private void LoadLocalization()
		{
			try
			{
				// The caption is the localized name, a space, then Application.ProductVersion.
				this.Text = localization.Instance().main_form_caption + " " + Application.ProductVersion;

				file_toolStripMenuItem.Text = localization.Instance().main_form_menu_file;
				exit_toolStripMenuItem.Text = localization.Instance().main_form_menu_exit;
				service_toolStripMenuItem.Text = localization.Instance().main_form_menu_service;
				settings_toolStripMenuItem.Text = localization.Instance().main_form_menu_settings;

				// Clearing first means the box ends up holding exactly the three localized lines.
				main_textBox.Clear();
				main_textBox.AppendText(localization.Instance().main_form_text0 + Environment.NewLine);
				main_textBox.AppendText(localization.Instance().main_form_text1 + Environment.NewLine);
				main_textBox.AppendText(localization.Instance().main_form_text2 + Environment.NewLine);

				start_button.Text = localization.Instance().main_form_start_button;
				stop_button.Text = localization.Instance().main_form_stop_button;
			}
			catch { }
		}

		#endregion localization

		#region gui

		/// <summary>
		/// Menu and Start are usable only while idle, and Stop only while a run is active. The two
		/// states never overlap.
		/// </summary>
		private void EnableControls(bool enable)
		{
			main_menuStrip.Enabled = enable;
			start_button.Enabled = enable;

			stop_button.Enabled = !enable;
		}

		private void UpdateStatusString()
		{
			uart_name_toolStripStatusLabel.Text = Properties.Settings.Default.uart_name;
			// Only the bare file name is shown: C:\fw\set.xml displays as set.
			config_file_name_toolStripStatusLabel.Text = System.IO.Path.GetFileNameWithoutExtension(Properties.Settings.Default.configuration_file_name);
		}

		private void exit_toolStripMenuItem_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void settings_toolStripMenuItem_Click(object sender, EventArgs e)
		{
			using (settings_Form settingsForm = new settings_Form())
			{
				settingsForm.ShowDialog();
				// ShowDialog blocks until the dialog closes, so the labels show whatever the
				// settings hold afterwards, whichever way the dialog was closed.
				UpdateStatusString();
			}
		}

		/// <summary>
		/// Controls are disabled before validation so a second click cannot start the worker twice.
		/// Every failure on this path re-enables them.
		/// </summary>
		private void start_button_Click(object sender, EventArgs e)
		{
			try
			{
				EnableControls(false);

				// Both checks throw into the catch below, which reports the message and returns
				// the form to idle.
				if (String.IsNullOrEmpty(Properties.Settings.Default.configuration_file_name))
					throw new Exception(localization.Instance().main_form_no_config_file_error);

				if (String.IsNullOrEmpty(Properties.Settings.Default.uart_baudrate))
					throw new Exception(localization.Instance().main_form_no_uart_baubrate_error);


				// From here on, RunWorkerCompleted is responsible for re-enabling the controls.
				main_backgroundWorker.RunWorkerAsync();
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, localization.Instance().main_form_error, MessageBoxButtons.OK, MessageBoxIcon.Error);
				
				EnableControls(true);
			}
		}

		private void stop_button_Click(object sender, EventArgs e)
		{
			// CancelAsync only raises CancellationPending. The worker loop sees it at its next
			// condition check, after the current Process call returns, so the run can take a
			// moment to stop.
			main_backgroundWorker.CancelAsync();
		}

		/// <summary>
		/// Runs off the UI thread. Failures are handed back through e.Result instead of being
		/// thrown, so RunWorkerCompleted can report them.
		/// </summary>
		private void main_backgroundWorker_DoWork(object sender, DoWorkEventArgs e)
		{
			try
			{

				// Load never throws. A missing or malformed file yields an empty config, so all
				// three firmware paths stay null and the manager receives a baudrate of 0.
				ble_config cfg = ble_config.Load(Properties.Settings.Default.configuration_file_name);
				// Firmware names are resolved against the settings file's folder: C:\fw\set.xml
				// with cpu.hex gives C:\fw\cpu.hex. An empty name leaves that path null.
				string cfg_path = System.IO.Path.GetDirectoryName(System.IO.Path.GetFullPath(Properties.Settings.Default.configuration_file_name));

				string cpu_fw = null;
				string cpu_translator_fw = null;
				string bluetooth_fw = null;

				if (!String.IsNullOrEmpty(cfg.cpu_firmware_file_name))
					cpu_fw = cfg_path + Path.DirectorySeparatorChar + cfg.cpu_firmware_file_name;

				if (!String.IsNullOrEmpty(cfg.cpu_translator_firmware_file_name))
					cpu_translator_fw = cfg_path + Path.DirectorySeparatorChar + cfg.cpu_translator_firmware_file_name;

				if (!String.IsNullOrEmpty(cfg.bluetooth_firmware_file_name))
					bluetooth_fw = cfg_path + Path.DirectorySeparatorChar + cfg.bluetooth_firmware_file_name;

				// The using block disposes the manager on every exit, including the user-break
				// exception thrown inside it.
				using (ble_updater_manager manager = new ble_updater_manager(Properties.Settings.Default.uart_name, cfg.baudrate, cpu_fw, cpu_translator_fw, bluetooth_fw))
				{
					// Starting at -1 makes the first reading get reported. Later readings are
					// reported only when they change, so the UI thread is not flooded.
					Int32 prev_progress = -1;

					while ((manager.IsWorking) && (!main_backgroundWorker.CancellationPending))
					{
						manager.Process();

						if (prev_progress != manager.Progress)
						{
							main_backgroundWorker.ReportProgress(manager.Progress);
							prev_progress = manager.Progress;
						}

						// Pauses between Process steps so the loop does not spin at full load.
						Thread.Sleep(1);
					}

					// If the manager is still working after the loop, the loop ended through
					// cancellation, so this is reported as a user break, not success.
					if (manager.IsWorking)
						throw new Exception(localization.Instance().main_form_break_by_user_error);
				}
			}
			catch (Exception ex)
			{
				// The exception is stored rather than left unhandled. An unhandled one would go to
				// e.Error instead, and reading e.Result would then itself throw.
				e.Result = ex;
			}
		}

		/// <summary>
		/// ReportProgress raises this handler on the UI thread, so it can set the progress bar
		/// directly.
		/// </summary>
		private void main_backgroundWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
		{
			// Clamps the value, because setting Value outside Minimum..Maximum throws. With the
			// default 0..100, a report of 150 shows 100.
			if ((e.ProgressPercentage >= total_toolStripProgressBar.Minimum) && (e.ProgressPercentage <= total_toolStripProgressBar.Maximum))
			{
				total_toolStripProgressBar.Value = e.ProgressPercentage;
			}
			else if (e.ProgressPercentage < total_toolStripProgressBar.Minimum)
			{
				total_toolStripProgressBar.Value = total_toolStripProgressBar.Minimum;
			}
			else if (e.ProgressPercentage > total_toolStripProgressBar.Maximum)
			{
				total_toolStripProgressBar.Value = total_toolStripProgressBar.Maximum;
			}
		}

		/// <summary>
		/// This runs on the UI thread after DoWork returns, whether the run succeeded, failed or
		/// was cancelled.
		/// </summary>
		private void main_backgroundWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			try
			{
				// Rethrowing sends worker errors into the same error box as any other failure.
				if (e.Result is Exception)
				{
					throw (e.Result as Exception);
				}

				// This is reached whenever Result is not an Exception, which includes the normal
				// case where Result was never set.
				MessageBox.Show(localization.Instance().main_form_firmware_update_complete_success, localization.Instance().main_form_result, MessageBoxButtons.OK, MessageBoxIcon.Information);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, localization.Instance().main_form_error, MessageBoxButtons.OK, MessageBoxIcon.Error);
			}

			// Runs on every outcome so the form always returns to idle.
			EnableControls(true);
		}

		#endregion gui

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
			// The designer container is disposed only on an explicit Dispose, not during
			// finalization.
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(main_Form));
			this.main_menuStrip = new System.Windows.Forms.MenuStrip();
			this.file_toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.exit_toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.service_toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.settings_toolStripMenuItem = new System.Windows.Forms.ToolStripMenuItem();
			this.main_statusStrip = new System.Windows.Forms.StatusStrip();
			this.uart_name_toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.config_file_name_toolStripStatusLabel = new System.Windows.Forms.ToolStripStatusLabel();
			this.total_toolStripProgressBar = new System.Windows.Forms.ToolStripProgressBar();
			this.start_button = new System.Windows.Forms.Button();
			this.stop_button = new System.Windows.Forms.Button();
			this.main_backgroundWorker = new System.ComponentModel.BackgroundWorker();
			this.main_textBox = new System.Windows.Forms.TextBox();
			this.main_menuStrip.SuspendLayout();
			this.main_statusStrip.SuspendLayout();
			this.SuspendLayout();
			// 
			// main_menuStrip
			// 
			this.main_menuStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.file_toolStripMenuItem,
            this.service_toolStripMenuItem});
			this.main_menuStrip.Location = new System.Drawing.Point(0, 0);
			this.main_menuStrip.Name = "main_menuStrip";
			this.main_menuStrip.Size = new System.Drawing.Size(384, 24);
			this.main_menuStrip.TabIndex = 0;
			this.main_menuStrip.Text = "menuStrip1";
			// 
			// file_toolStripMenuItem
			// 
			this.file_toolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.exit_toolStripMenuItem});
			this.file_toolStripMenuItem.Name = "file_toolStripMenuItem";
			this.file_toolStripMenuItem.Size = new System.Drawing.Size(48, 20);
			this.file_toolStripMenuItem.Text = "Файл";
			// 
			// exit_toolStripMenuItem
			// 
			this.exit_toolStripMenuItem.Name = "exit_toolStripMenuItem";
			this.exit_toolStripMenuItem.Size = new System.Drawing.Size(108, 22);
			this.exit_toolStripMenuItem.Text = "Выход";
			this.exit_toolStripMenuItem.Click += new System.EventHandler(this.exit_toolStripMenuItem_Click);
			// 
			// service_toolStripMenuItem
			// 
			this.service_toolStripMenuItem.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.settings_toolStripMenuItem});
			this.service_toolStripMenuItem.Name = "service_toolStripMenuItem";
			this.service_toolStripMenuItem.Size = new System.Drawing.Size(59, 20);
			this.service_toolStripMenuItem.Text = "Сервис";
			// 
			// settings_toolStripMenuItem
			// 
			this.settings_toolStripMenuItem.Name = "settings_toolStripMenuItem";
			this.settings_toolStripMenuItem.Size = new System.Drawing.Size(134, 22);
			this.settings_toolStripMenuItem.Text = "Настройки";
			this.settings_toolStripMenuItem.Click += new System.EventHandler(this.settings_toolStripMenuItem_Click);
			// 
			// main_statusStrip
			// 
			this.main_statusStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.uart_name_toolStripStatusLabel,
            this.config_file_name_toolStripStatusLabel,
            this.total_toolStripProgressBar});
			this.main_statusStrip.Location = new System.Drawing.Point(0, 147);
			this.main_statusStrip.Name = "main_statusStrip";
			this.main_statusStrip.Size = new System.Drawing.Size(384, 24);
			this.main_statusStrip.TabIndex = 4;
			this.main_statusStrip.Text = "statusStrip1";
			// 
			// uart_name_toolStripStatusLabel
			// 
			this.uart_name_toolStripStatusLabel.AutoSize = false;
			this.uart_name_toolStripStatusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.uart_name_toolStripStatusLabel.Name = "uart_name_toolStripStatusLabel";
			this.uart_name_toolStripStatusLabel.Size = new System.Drawing.Size(60, 19);
			this.uart_name_toolStripStatusLabel.Text = "-";
			this.uart_name_toolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// config_file_name_toolStripStatusLabel
			// 
			this.config_file_name_toolStripStatusLabel.BorderSides = System.Windows.Forms.ToolStripStatusLabelBorderSides.All;
			this.config_file_name_toolStripStatusLabel.Name = "config_file_name_toolStripStatusLabel";
			this.config_file_name_toolStripStatusLabel.Size = new System.Drawing.Size(207, 19);
			this.config_file_name_toolStripStatusLabel.Spring = true;
			this.config_file_name_toolStripStatusLabel.Text = "-";
			this.config_file_name_toolStripStatusLabel.TextAlign = System.Drawing.ContentAlignment.MiddleLeft;
			// 
			// total_toolStripProgressBar
			// 
			this.total_toolStripProgressBar.Name = "total_toolStripProgressBar";
			this.total_toolStripProgressBar.Size = new System.Drawing.Size(100, 18);
			this.total_toolStripProgressBar.Style = System.Windows.Forms.ProgressBarStyle.Continuous;
			// 
			// start_button
			// 
			this.start_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.start_button.Font = new System.Drawing.Font("Microsoft Sans Serif", 8.25F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(204)));
			this.start_button.Location = new System.Drawing.Point(216, 123);
			this.start_button.Name = "start_button";
			this.start_button.Size = new System.Drawing.Size(75, 23);
			this.start_button.TabIndex = 2;
			this.start_button.Text = "Пуск";
			this.start_button.UseVisualStyleBackColor = true;
			this.start_button.Click += new System.EventHandler(this.start_button_Click);
			// 
			// stop_button
			// 
			this.stop_button.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.stop_button.Enabled = false;
			this.stop_button.Location = new System.Drawing.Point(297, 123);
			this.stop_button.Name = "stop_button";
			this.stop_button.Size = new System.Drawing.Size(75, 23);
			this.stop_button.TabIndex = 3;
			this.stop_button.Text = "Стоп";
			this.stop_button.UseVisualStyleBackColor = true;
			this.stop_button.Click += new System.EventHandler(this.stop_button_Click);
			// 
			// main_backgroundWorker
			// 
			this.main_backgroundWorker.WorkerReportsProgress = true;
			this.main_backgroundWorker.WorkerSupportsCancellation = true;
			this.main_backgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(this.main_backgroundWorker_DoWork);
			this.main_backgroundWorker.ProgressChanged += new System.ComponentModel.ProgressChangedEventHandler(this.main_backgroundWorker_ProgressChanged);
			this.main_backgroundWorker.RunWorkerCompleted += new System.ComponentModel.RunWorkerCompletedEventHandler(this.main_backgroundWorker_RunWorkerCompleted);
			// 
			// main_textBox
			// 
			this.main_textBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
						| System.Windows.Forms.AnchorStyles.Left)
						| System.Windows.Forms.AnchorStyles.Right)));
			this.main_textBox.Location = new System.Drawing.Point(12, 27);
			this.main_textBox.Multiline = true;
			this.main_textBox.Name = "main_textBox";
			this.main_textBox.ReadOnly = true;
			this.main_textBox.Size = new System.Drawing.Size(360, 90);
			this.main_textBox.TabIndex = 1;
			this.main_textBox.TabStop = false;
			// 
			// main_Form
			// 
			this.AcceptButton = this.start_button;
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(384, 171);
			this.Controls.Add(this.main_textBox);
			this.Controls.Add(this.stop_button);
			this.Controls.Add(this.start_button);
			this.Controls.Add(this.main_statusStrip);
			this.Controls.Add(this.main_menuStrip);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.MainMenuStrip = this.main_menuStrip;
			this.MaximizeBox = false;
			this.MinimumSize = new System.Drawing.Size(400, 210);
			this.Name = "main_Form";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Obroria BLE updater";
			this.main_menuStrip.ResumeLayout(false);
			this.main_menuStrip.PerformLayout();
			this.main_statusStrip.ResumeLayout(false);
			this.main_statusStrip.PerformLayout();
			this.ResumeLayout(false);
			this.PerformLayout();

		}

		#endregion Windows Form Designer generated code
		private MenuStrip main_menuStrip;
		private StatusStrip main_statusStrip;
		private Button start_button;
		private Button stop_button;
		private ToolStripMenuItem file_toolStripMenuItem;
		private ToolStripMenuItem exit_toolStripMenuItem;
		private ToolStripMenuItem service_toolStripMenuItem;
		private ToolStripMenuItem settings_toolStripMenuItem;
		private ToolStripStatusLabel uart_name_toolStripStatusLabel;
		private ToolStripProgressBar total_toolStripProgressBar;
		/// <summary>
		/// InitializeComponent sets WorkerReportsProgress and WorkerSupportsCancellation on this
		/// worker. Without them, ReportProgress and CancelAsync throw InvalidOperationException.
		/// </summary>
		private BackgroundWorker main_backgroundWorker;
		private ToolStripStatusLabel config_file_name_toolStripStatusLabel;
		private TextBox main_textBox;
	}
}
