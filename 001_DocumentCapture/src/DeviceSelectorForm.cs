using System;
using System.Windows.Forms;

namespace DocumentCapture
{
    /// <summary>
    /// Lets the user choose one of the scanners DeviceManager finds.
    /// </summary>
    public partial class DeviceSelectorForm : Form
    {
        private string selectedDevice;

        public DeviceSelectorForm()
        {
            InitializeComponent();
            this.Text = Properties.Resources.String_AppName;
            foreach (DriverProperty driver in new DeviceManager().Devices)
            {
                this.deviceListBox.Items.Add(driver.Name);
            }
            // With no scanner only Cancel is left, under the no-driver message.
            this.messageLabel.Text = Properties.Resources.Error_CannotFindDriver;
            this.messageLabel.Visible = this.deviceListBox.Items.Count == 0;
            this.okButton.Enabled = false;
        }

        /// <summary>
        /// The device to preselect; after OK, the device the user chose.
        /// </summary>
        public string SelectedDevice
        {
            get
            {
                return this.selectedDevice;
            }
            set
            {
                this.selectedDevice = value;
                this.deviceListBox.SelectedIndex = value == null ? -1 : this.deviceListBox.Items.IndexOf(value);
            }
        }

        /// <summary>
        /// True when the preset device is missing or is not one of the listed scanners.
        /// </summary>
        public bool ShouldShowSelector
        {
            get
            {
                return string.IsNullOrEmpty(this.selectedDevice) || !this.deviceListBox.Items.Contains(this.selectedDevice);
            }
        }

        private void deviceListBox_SelectedIndexChanged(object sender, EventArgs e)
        {
            this.okButton.Enabled = this.deviceListBox.SelectedIndex >= 0;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            this.selectedDevice = (string)this.deviceListBox.SelectedItem;
        }
    }
}
