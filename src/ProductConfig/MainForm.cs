/*
 * A Windows Forms window that sets up a Modbus meter over a serial port: it reads the meter's
 * identity into a list, writes a new slave address or location, and logs each outcome. Every
 * button runs its action through a handler that logs any exception under the button's text, so a
 * failed action leaves the form running. Each action starts with connect, which stores the port
 * settings, opens the port and builds a new ModbusCom for the address in the address box, so that
 * box must hold the meter's present address. After an address write succeeds, the box takes the
 * new address, so the next action reaches the meter where it now answers.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;
using Brinonix.Common;
using ProductConfig.Properties;

namespace ProductConfig
{
    /// <summary>
    /// The program's window: the serial port settings, the meter's identity, its two writes and the
    /// log. Each action opens the port, talks Modbus to the meter's present address and logs what
    /// it did.
    /// </summary>
    class MainForm : Form
    {
        internal ComboBox portBox = new ComboBox();
        internal ComboBox baudBox = new ComboBox();
        internal ComboBox parityBox = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList };
        /// <summary>
        /// 1 to 247 is the Modbus range of unicast slave addresses; address 0 is a broadcast, to
        /// which no slave replies.
        /// </summary>
        internal NumericUpDown addressBox = new NumericUpDown { Minimum = 1, Maximum = 247, Value = 1 };
        internal ListView infoList = new ListView { View = View.Details, FullRowSelect = true };
        internal NumericUpDown newAddressBox = new NumericUpDown { Minimum = 1, Maximum = 247, Value = 1 };
        internal TextBox locationBox = new TextBox();
        internal RichTextBox logBox = new RichTextBox { ReadOnly = true };

        /// <summary>
        /// One port object serves the form's whole life; connect sets its parity and calls TryOpen
        /// on it before every action.
        /// </summary>
        private SerialPortEx port = new SerialPortEx("meter");
        /// <summary>
        /// Replaced on every connect; readInfo takes Model, SerialNumber, Address and Location from
        /// it after ReadAllDeviceInfo.
        /// </summary>
        private ModbusCom com;

        public MainForm() {
            Text = "ProductConfig";
            ClientSize = new Size(600, 560);

            portBox.Items.AddRange(SerialPort.GetPortNames());
            portBox.Text = Settings.Default.ComPort;
            baudBox.Items.AddRange(new object[] { "1200", "2400", "4800", "9600", "19200", "38400", "57600", "115200" });
            // A stored baud rate of 0 or less falls back to 9600.
            baudBox.Text = Settings.Default.BaudRate > 0 ? Settings.Default.BaudRate.ToString() : "9600";
            foreach (Parity parity in Enum.GetValues(typeof(Parity))) {
                parityBox.Items.Add(parity);
            }
            parityBox.SelectedItem = (Parity)Settings.Default.Parity;
            infoList.Columns.Add("Item", 120);
            infoList.Columns.Add("Value", 440);

            place("Port", portBox, 12, 12, 200);
            place("Baud rate", baudBox, 222, 12, 100);
            place("Parity", parityBox, 332, 12, 90);
            place("Address", addressBox, 432, 12, 60);
            place(null, button("Read", readInfo), 502, 12, 86);
            place(null, infoList, 12, 70, 576, 140);
            place("New address", newAddressBox, 12, 240, 90);
            place(null, button("Write address", writeAddress), 112, 240, 110);
            place("Location (31 characters at most)", locationBox, 232, 240, 236);
            place(null, button("Write location", writeLocation), 478, 240, 110);
            place(null, logBox, 12, 300, 576, 248);

            Log.RegisterTextTarget(logBox, Log.Info);
        }

        /// <summary>
        /// The label goes at y and the control 20 pixels below it; a height of 0 leaves the control
        /// at its own height.
        /// </summary>
        private void place(string label, Control control, int x, int y, int width, int height = 0) {
            if (label != null) {
                Controls.Add(new Label { Text = label, Location = new Point(x, y), AutoSize = true });
            }
            control.Location = new Point(x, y + 20);
            control.Width = width;
            if (height > 0) {
                control.Height = height;
            }
            Controls.Add(control);
        }

        private Button button(string text, Action action) {
            Button b = new Button { Text = text };
            // An action's exception is logged with the button's text and goes no further than this
            // handler, so non-numeric baud text (int.Parse throws) or a port error only adds a log
            // line.
            b.Click += (sender, e) => {
                try {
                    action();
                } catch (Exception ex) {
                    Log.LogException(ex, text);
                }
            };
            return b;
        }

        /// <summary>
        /// Saves the port settings, opens the port with them and connects to the present address.
        /// </summary>
        private ModbusCom connect() {
            int baudRate = int.Parse(baudBox.Text);
            Parity parity = (Parity)parityBox.SelectedItem;
            Settings.Default.ComPort = portBox.Text;
            Settings.Default.BaudRate = baudRate;
            Settings.Default.Parity = (int)parity;
            // The settings are saved before the port opens, so they are kept even when opening the
            // port or the Modbus exchange fails.
            Settings.Default.Save();

            port.Parity = parity;
            port.TryOpen(portBox.Text, baudRate);
            // The address box is limited to 1 to 247, so the byte cast keeps its value.
            com = new ModbusCom(port, (byte)addressBox.Value);
            return com;
        }

        internal void readInfo() {
            infoList.Items.Clear();
            Dictionary<string, string> info = connect().ReadAllDeviceInfo();
            // A null dictionary means the meter did not answer; an entry whose value is null is
            // shown as empty text.
            if (info == null) {
                Log.LogMessage(Log.Warning, "Read: no answer from address {0}", addressBox.Value);
                return;
            }
            foreach (KeyValuePair<string, string> entry in info) {
                infoList.Items.Add(new ListViewItem(new[] { entry.Key, entry.Value ?? "" }));
            }
            Log.LogMessage(Log.Success, "Read: {0} {1} at address {2}, location \"{3}\"", com.Model, com.SerialNumber, com.Address, com.Location);
        }

        internal void writeAddress() {
            int address = (int)newAddressBox.Value;
            if (!connect().WriteAddress(address)) {
                Log.LogMessage(Log.Error, "Write address: no answer from address {0}", addressBox.Value);
                return;
            }
            // The box moves to the new address only after the write succeeds; on failure it keeps
            // the old one.
            addressBox.Value = address;
            Log.LogMessage(Log.Success, "Address changed to {0}", address);
        }

        internal void writeLocation() {
            if (!connect().WriteLocation(locationBox.Text)) {
                Log.LogMessage(Log.Error, "Write location: no answer from address {0}", addressBox.Value);
                return;
            }
            Log.LogMessage(Log.Success, "Location changed to \"{0}\"", locationBox.Text);
        }
    }
}
