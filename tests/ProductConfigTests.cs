/*
 * Runs ModbusCom and MainForm against the meter served on a PtyPair: reading the identity fields,
 * changing the Modbus address, writing the location text, and reading with no meter attached. Each
 * test opens its own pair, and the inner using closes the program's SerialPort before the pair is
 * torn down.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Windows.Forms;
using Brinonix.Common;
using ProductConfig;
using Xunit;

public class ProductConfigTests
{
    [Fact]
    public void ReadsTheMetersIdentity()
    {
        using (PtyPair Pair = new PtyPair())
        using (SerialPort Port = Pair.OpenProgramEnd())
        {
            // ReadAllDeviceInfo returns every field as a string keyed by name, the Modbus address
            // included.
            Dictionary<string, string> Info = new ModbusCom(Port, 1).ReadAllDeviceInfo();
            Assert.Equal("1", Info["Address"]);
            Assert.Equal("PM3", Info["Model"]);
            Assert.Equal("B3000417", Info["SerialNumber"]);
            Assert.Equal("2.14", Info["Firmware"]);
            Assert.Equal("Main switchboard", Info["Location"]);
        }
    }

    [Fact]
    public void WritesTheAddressThenReadsAtTheNewOne()
    {
        using (PtyPair Pair = new PtyPair())
        using (SerialPort Port = Pair.OpenProgramEnd())
        {
            // A second ModbusCom at address 9 then reads the meter back, so the meter has taken
            // the new address.
            Assert.True(new ModbusCom(Port, 1).WriteAddress(9));
            Assert.Equal("9", new ModbusCom(Port, 9).ReadAllDeviceInfo()["Address"]);
        }
    }

    [Fact]
    public void WritesALocationOf31CharactersAtMost()
    {
        using (PtyPair Pair = new PtyPair())
        using (SerialPort Port = Pair.OpenProgramEnd())
        {
            ModbusCom Com = new ModbusCom(Port, 1);
            Assert.True(Com.WriteLocation("Roof plant room"));
            Assert.Equal("Roof plant room", Com.ReadAllDeviceInfo()["Location"]);
            // A 32-character location throws ArgumentException and the meter's own Location stays
            // as before, so the length is checked before the meter is changed.
            Assert.Throws<ArgumentException>(() => Com.WriteLocation(new string('x', 32)));
            Assert.Equal("Roof plant room", Pair.Meter.Location);
            // An empty string is accepted and reads back empty.
            Assert.True(Com.WriteLocation(""));
            Assert.Equal("", Com.ReadAllDeviceInfo()["Location"]);
        }
    }

    [Fact]
    public void NoMeterOnTheLineReadsAsNull()
    {
        using (PtyPair Pair = new PtyPair(WithMeter: false))
        using (SerialPort Port = Pair.OpenProgramEnd())
        {
            // With nobody answering on the meter end, ReadAllDeviceInfo returns null rather than
            // throwing.
            Assert.Null(new ModbusCom(Port, 1).ReadAllDeviceInfo());
        }
    }

    [Fact]
    public void MainFormReadFillsTheFieldsFromTheMeter()
    {
        using (PtyPair Pair = new PtyPair())
        using (MainForm Form = new MainForm())
        {
            // MainForm takes the port from the portBox text; readInfo fills infoList with one row
            // per field, the name as item text and the value in the first subitem, and writes a
            // summary line to logBox.
            Form.portBox.Text = Pair.ProgramEnd;
            Form.readInfo();
            Dictionary<string, string> Shown = Form.infoList.Items.Cast<ListViewItem>().ToDictionary(Item => Item.Text, Item => Item.SubItems[1].Text);
            Assert.Equal("PM3", Shown["Model"]);
            Assert.Equal("Main switchboard", Shown["Location"]);
            Assert.Contains("Read: PM3 B3000417 at address 1", Form.logBox.Text);
            Log.RegisterTextTarget(Form.logBox, Log.Disabled);
        }
    }
}
