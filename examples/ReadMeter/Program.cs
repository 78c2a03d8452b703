// Reads and writes a meter through Brinonix.BACnet, naming its points through MeterObjects. The
// meter here is the stand-in Meter.MeterLink, at MAC address 12 of its MS/TP link.
using System;
using System.Collections.Generic;
using System.IO;
using Brinonix.BACnet;
using Meter;
using MeterObjects;

namespace ReadMeter
{
    static class Program
    {
        static void Main()
        {
            // Both numbers are 12, and MeterLink.Send answers a confirmed request only when its
            // destination equals the MAC address the link was built with; any other destination
            // throws.
            BACnetDevice Meter = new BACnetDevice(new MeterLink(12), 12);
            // Instance 4194303 stands for whichever device answers.
            BACnetObject Device = new BACnetObject(BACnetObjectType.Device, 4194303);
            AnalogInputs Inputs = new AnalogInputs();
            MultiStateValues States = new MultiStateValues();
            BinaryValues Binaries = new BinaryValues();
            Accumulators Accumulators = new Accumulators();
            // This is the object MeterLink lists as phase 1 RMS voltage, because BACnetObject
            // equality goes by object identifier; the reads and the Who-Has by ID below rely on
            // that.
            AnalogInput Voltage = Inputs.Phase[0].RmsVoltage.Continuous;

            // Device has the wildcard instance, and MeterLink.Find maps it to its own device
            // object, so the model name read here comes from that object's table.
            Console.WriteLine("Model: {0}", Meter.ReadProperty(Device.GetPropertyReference(BACnetProperty.ModelName)));
            Console.WriteLine("Phase 1 RMS voltage: {0}", Meter.ReadProperty(Voltage.GetPropertyReference(BACnetProperty.PresentValue)));
            // MeterLink builds the object list from its table keys on each read, one identifier
            // per object added in its constructor.
            Console.WriteLine("Object list: {0}", string.Join<BACnetValue>(", ", Meter.ReadProperty(Device.GetPropertyReference(BACnetProperty.ObjectList))));

            // MeterLink encodes each of the six results on its own, as a value or an error, so one
            // unknown property does not spoil the others. Prescale and scale have no
            // BACnetProperty field, so their BACnetPropertyID numbers are passed as uint.
            BACnetValueGroup Values = Meter.ReadMultiple(new[]
            {
                Voltage.GetPropertyReference(BACnetProperty.Units),
                Voltage.Reliability,
                States.SystemCurrentSensorTechnology.GetPropertyReference(BACnetProperty.PresentValue),
                Accumulators.PulseInput1.GetPropertyReference((uint)BACnetPropertyID.PropPrescale),
                Accumulators.PulseInput1.GetPropertyReference((uint)BACnetPropertyID.PropScale),
                Accumulators.PulseInput1.GetPropertyReference(BACnetProperty.Description)
            });
            Console.WriteLine("Read several at once:");
            foreach (KeyValuePair<BACnetProperty, BACnetValue> Item in Values)
                Console.WriteLine("  {0} = {1}", Item.Key, Item.Value);
            // The entry is converted to uint and then to its enum; MeterLink stores Volts for this
            // input.
            Console.WriteLine("Units: {0}", (BACnetUnits)(uint)Values[BACnetProperty.Units]);
            Console.WriteLine("Reliability: {0}", (BACnetDevice.Reliability)(uint)Values[BACnetProperty.Reliability]);
            Console.WriteLine("System sensor technology: {0}", MultiStateValues.SystemSensorTechString(
                (MultiStateValues.SystemSensorTechValue)(uint)Values[States.SystemCurrentSensorTechnology]));

            BACnetProperty Identify = Binaries.IdentifyMeter.GetPropertyReference(BACnetProperty.PresentValue);
            // MeterLink rejects a priority outside 1 to 16 and otherwise stores the value
            // directly, so the read below gives 1.
            Meter.WriteProperty(Identify, new BACnetEnumerated(1), 8);
            Console.WriteLine("Identify meter, written at priority 8: {0}", Meter.ReadProperty(Identify));

            BACnetProperty StateText = States.SystemCurrentSensorTechnology.GetPropertyReference(MeterLink.StateText);
            BACnetProperty Location = Device.GetPropertyReference(BACnetProperty.Location);
            // MeterLink applies the writes in order and stops at the first that fails, which
            // leaves any earlier ones written; each new value must have the type of the value
            // already stored.
            Meter.WriteMultiple(new BACnetValueGroup
            {
                { Location, new BACnetCharString("Roof plant room") },
                { StateText, new BACnetArray(new List<BACnetValue> { null, new BACnetCharString("Conflicting sensors") }) }
            });
            Console.WriteLine("Written together: location {0}; state texts {1}", Meter.ReadProperty(Location), string.Join<BACnetValue>(", ", Meter.ReadProperty(StateText)));

            byte[] File = Meter.ReadFile(new BACnetObject(BACnetObjectType.File, 1));
            // BitConverter.ToString with a count of 8 throws if fewer than 8 bytes came back.
            Console.WriteLine("File: {0} bytes, starting {1}", File.Length, BitConverter.ToString(File, 0, 8));

            Console.WriteLine("Group:");
            // MeterLink answers a group's present value with the present values of its members:
            // phase 1 voltage, phase 1 current and pulse input 1.
            foreach (KeyValuePair<BACnetProperty, BACnetValue> Item in Meter.ReadPropertyGroup(new BACnetObject(BACnetObjectType.Group, 1).GetPropertyReference(BACnetProperty.PresentValue)))
                Console.WriteLine("  {0} = {1}", Item.Key, Item.Value);

            // MeterLink queues one I-Have for each object whose name matches exactly, so each loop
            // prints one line per match.
            foreach (BACnetDevice.IHaveResult Found in Meter.WhoHas(new BACnetCharString("Pulse input 1")))
                Console.WriteLine("Who has \"Pulse input 1\": {0} has {1}", Found.Device, Found.Object);
            foreach (BACnetDevice.IHaveResult Found in Meter.WhoHas(Voltage.ID))
                Console.WriteLine("Who has {0}: {1} has \"{2}\"", Voltage.ID, Found.Device, Found.Name);

            // MeterLink keeps the difference between this time and its own clock, so the date and
            // time read next are this time plus the time elapsed since.
            Meter.TimeSynchronization(new DateTime(2027, 1, 1, 8, 0, 0));
            Console.WriteLine("Clock after time synchronisation: {0} {1}",
                Meter.ReadProperty(Device.GetPropertyReference(MeterLink.LocalDate)),
                Meter.ReadProperty(Device.GetPropertyReference(MeterLink.LocalTime)));

            // MeterLink answers only this vendor's service 0; its result holds the model name and
            // then the serial number, which are decoded in that order from the same stream.
            MemoryStream Result = new MemoryStream(Meter.ConfirmedPrivateTransfer(new BACnetUnsigned(BACnetDevice.VendorID), new BACnetUnsigned(0)));
            Console.WriteLine("Private transfer: {0} {1}", BACnetValue.Decode(Result), BACnetValue.Decode(Result));

            try
            {
                // Instance 9999 is not in MeterLink's table, so the reply is an unknown-object
                // Error PDU, Send throws, and the exception message carries that reply.
                Meter.ReadProperty(new AnalogInput(9999).GetPropertyReference(BACnetProperty.PresentValue));
            }
            catch (Exception E)
            {
                Console.WriteLine("Reading AI9999: {0}", E.Message);
            }
        }
    }
}
