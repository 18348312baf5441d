using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace rendavel
{
    public partial class settings_Form : Form
    {
        public settings_Form()
        {
            InitializeComponent();
            LoadLocalization();
            // Port names are read only once, when the form is created.
            uart_name_comboBox.Items.AddRange(System.IO.Ports.SerialPort.GetPortNames());
        }

        private void LoadLocalization()
        {
            // If a lookup fails, captions set before it stay localized and the rest keep the
            // designer text.
            try
            {
                this.Text = localization.Instance().settings_form_caption;
                uart_groupBox.Text = localization.Instance().settings_form_uart_group;
                uart_name_label.Text = localization.Instance().settings_form_uart_name;
                uart_baudrate_label.Text = localization.Instance().settings_form_uart_baudrate;
                configuration_file_name_groupBox.Text = localization.Instance().settings_form_config_file_group;
                configuration_file_name_button.Text = localization.Instance().settings_form_config_file_button;
                save_button.Text = localization.Instance().settings_form_config_save_button;
                cancel_button.Text = localization.Instance().settings_form_config_cancel_button;
            }
            catch
            {
                // Localization error, no need to do something
            }
        }

        private void configuration_file_name_button_Click(object sender, EventArgs e)
        {
            if (configuration_file_openFileDialog.ShowDialog() == DialogResult.OK)
            {
                // Through its binding, the label also writes the path into the settings; it
                // reaches disk only on Save.
                configuration_file_name_label.Text = configuration_file_openFileDialog.FileName;
            }
        }

        private void save_button_Click(object sender, EventArgs e)
        {
            // Under Mono a DropDownList ComboBox raises no TextChanged when an item is chosen, so
            // its binding never writes the chosen port; and a setting still at its default is saved
            // as an empty value unless it has been assigned.
            Properties.Settings.Default.uart_name = uart_name_comboBox.Text;
            foreach (System.Configuration.SettingsPropertyValue value in Properties.Settings.Default.PropertyValues)
                value.PropertyValue = value.PropertyValue;
            Properties.Settings.Default.Save();
            this.Close();
        }

        private void cancel_button_Click(object sender, EventArgs e)
        {
            // The bindings copy every edit into Settings.Default at once, so Reload is what
            // discards unsaved changes.
            Properties.Settings.Default.Reload();
            this.Close();
        }
    }
}
