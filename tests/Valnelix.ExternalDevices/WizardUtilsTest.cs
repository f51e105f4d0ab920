using System;
using System.Xml;
using Valnelix.ExternalDevices.Helpers;
using Valnelix.ExternalDevices.Protocols.ModBus;
using Xunit;

namespace Valnelix.Tests.ExternalDevices
{
    public class WizardUtilsTest
    {
        static XmlDocument Reload(XmlDocument doc)
        {
            WizardUtils.ClearCache();
            var copy = new XmlDocument();
            copy.LoadXml(doc.OuterXml);
            return copy;
        }

        [Fact]
        public void ModBusSettingsAreStoredAndReadBack()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?>\n<modbusconfig>\n</modbusconfig>");
            var settings = new ModBusSettings("Stand In") { Brand = "Valnelix", Model = "standin", Remarks = "test" };
            settings.SetEnergyUsage(0x0010, 2, 0.01, typeof(UInt32));
            settings.SetPowerUsage(0x0020, 1, 0.001, typeof(UInt16));
            WizardUtils.SetModBusSettingElement(settings, doc);

            doc = Reload(doc);
            var read = WizardUtils.GetModBusSettingByName(doc, "Stand In");
            Assert.NotNull(read);
            Assert.Equal(settings.Guid, read.Guid);
            Assert.Equal("standin", read.Model);
            Assert.Equal(0x0010, read.EnergyUsageRegister);
            Assert.Equal(2, read.EnergyUsageLength);
            Assert.Equal(0.01, read.EnergyUsageMultiplier);
            Assert.Equal(typeof(UInt32), read.EnergyUsageDataType);
            Assert.Equal(typeof(UInt16), read.PowerUsageDataType);
            Assert.False(read.HasEnergyProduction);
            Assert.Equal(0x0020, WizardUtils.GetModBusSettingByGUId(doc, settings.Guid).PowerUsageRegister);
        }

        [Fact]
        public void EthernetAndModbusDevicesAreStoredAndReadBack()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<?xml version=\"1.0\" encoding=\"utf-8\"?><modbusmeters><ethernetdevices></ethernetdevices></modbusmeters>");
            var gateway = new EthernetDevice("Gateway 1") { Host = "127.0.0.1", Port = 5020, Model = "gw", ModelGuid = "G", Remarks = "" };
            var meter = new ModBusDevice("Meter 1") { ModBusAddress = 10, Model = "standin", ModelGuid = "M", Remarks = "" };
            gateway.ModBusDevices.Add(meter);
            WizardUtils.SetEthernetDeviceElement(gateway, doc);

            doc = Reload(doc);
            var gateways = WizardUtils.GetWizardEthernetDevices(doc);
            Assert.Single(gateways);
            Assert.Equal("Gateway 1", gateways[0].Name);
            Assert.Equal("127.0.0.1", gateways[0].Host);
            Assert.Equal(5020, gateways[0].Port);
            var readMeter = Assert.Single(gateways[0].ModBusDevices);
            Assert.Equal("Meter 1", readMeter.Name);
            Assert.Equal(10, readMeter.ModBusAddress);
            Assert.Equal("M", readMeter.ModelGuid);
            Assert.Same(gateways[0], readMeter.Parent);
            Assert.Contains(readMeter, WizardUtils.GetModBusDevices(doc));
        }

        // A gateway that lists its meter by GUID only gets the meter of that GUID.
        [Fact]
        public void GatewayMeterStoredAsGuidReferenceIsReadBack()
        {
            var doc = new XmlDocument();
            doc.LoadXml("<modbusmeters><modbusdevices><modbusdevice guid='A1' name='Meter 1'><model>standin</model><busaddress>0x0A</busaddress></modbusdevice></modbusdevices>" +
                "<ethernetdevices><ethernetdevice guid='G1' name='Gateway 1'><model>gw</model><host>127.0.0.1</host><port>502</port><sockettimeout>10</sockettimeout><mode>RTU</mode>" +
                "<modbusdevices><modbusdevice guid='A1' /></modbusdevices></ethernetdevice></ethernetdevices></modbusmeters>");
            doc = Reload(doc);
            var gateway = Assert.Single(WizardUtils.GetWizardEthernetDevices(doc));
            Assert.Equal("Meter 1", Assert.Single(gateway.ModBusDevices).Name);
        }
    }
}
