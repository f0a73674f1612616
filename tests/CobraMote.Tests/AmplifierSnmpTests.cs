/*
 * Checks the SNMP path between the device model and simulated amplifiers that TestBed starts on
 * loopback addresses. Each simulated amplifier is disposable, and its indexer reads and writes raw
 * values by OID. Each test first builds the IoC container, because DeviceSnmpData, DeviceConstants
 * and IDeviceService are resolved from it. Connect then reads the global values and starts
 * communication, in that order. The tests drive controls, readers or presets and compare the
 * results with the raw values stored on the amplifier, including what happens when no amplifier
 * answers.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using CobraMote.AmpControls;
using CobraMote.CobraMoteDevice;
using CobraMote.CobraNetControls;
using CobraMote.Device;
using CobraMote.Infrastructure;
using CobraMote.Model;
using Xunit;

namespace CobraMote.Tests
{
    public class AmplifierSnmpTests
    {
        /// <summary>
        /// Sets the device up as the scan does: global values read from the amplifier, then
        /// StartCommunication.
        /// </summary>
        private static CDevice Connect(string ipAddress, string macAddress)
        {
            GlobalInfo globalInfo;
            bool error;
            // The reader reports failure through the out flag rather than by throwing, so the
            // assert stops the test here instead of letting a null GlobalInfo reach
            // StartCommunication.
            IoC.Resolve<DeviceSnmpData>().GetGlobalInformation(ipAddress, out globalInfo, out error);
            Assert.False(error);
            var device = new CDevice(UserMode.Installer) { MacAddress = macAddress, IPAddress = ipAddress };
            device.StartCommunication(globalInfo);
            return device;
        }

        [Fact]
        public void ControlSettersLandTheRawValueAtTheControlsOid()
        {
            TestBed.BuildContainer();
            using (var amplifier = TestBed.StartAmplifier("127.0.0.11"))
            {
                var device = Connect("127.0.0.11", "0011AABB0011");

                device.GetControl<GainControl>("DspGain").Gain = -6;
                device.GetControl<DelayControl>("Delay").Delay = 10;
                device.GetControl<GpioControl>("Monitor").StandbyAll = true;
                device.GetControl<CobraNetControl>("GlobalCobraNet").Location = "Hall B";

                // 10^(-6/20) is about 0.501187, and that times 2^29 (536870912) gives about 269.07
                // million, truncated to an int the same way the control is expected to do it.
                Assert.Equal((int)(Math.Pow(10, -6 / 20.0) * Math.Pow(2, 29)), amplifier[TestBed.Oid("DspGain_Gain")]);
                // A delay of 10 is expected to be stored as 480, which is 48 raw steps per unit.
                Assert.Equal(480, amplifier[TestBed.Oid("Delay_Delay1")]);
                Assert.Equal(0x70000000, amplifier[TestBed.Oid("Monitor_Write")]);
                Assert.Equal("Hall B", amplifier[TestBed.Oid("Location")]);

                // Mute, polarity and inversion set to the state they already have change nothing.
                var gain = device.GetControl<GainControl>("DspGain");
                var delay = device.GetControl<DelayControl>("Delay");
                // This gain belongs to the Delay control. The assertions below show that it leaves
                // the DspGain control and its OID at the -6 value.
                delay.Gain = -3;
                gain.Mute = false;
                gain.Polarity = false;
                delay.Inverted = false;
                // Mute is set true twice and then false, so the repeat must be harmless and
                // unmuting must leave the stored gain unchanged.
                gain.Mute = true;
                gain.Mute = true;
                gain.Mute = false;
                // Compared to 6 decimal places, because the gain is read back through the raw
                // fixed-point value.
                Assert.Equal(-6, gain.Gain, 6);
                Assert.False(gain.Polarity);
                Assert.False(delay.Inverted);
                Assert.Equal((int)(Math.Pow(10, -6 / 20.0) * Math.Pow(2, 29)), amplifier[TestBed.Oid("DspGain_Gain")]);

                // Typed and untyped equality agree for another object of the same amplifier.
                var other = new CDevice(UserMode.Installer) { MacAddress = "0011AABB0011" };
                // This only requires the two Equals overloads to give the same answer; which
                // answer they give is not asserted.
                Assert.Equal(device.Equals(other), device.Equals((object)other));
            }
        }

        [Fact]
        public void ReadsMapTheAmplifiersValuesOntoTheInfoObjects()
        {
            TestBed.BuildContainer();
            var snmpData = IoC.Resolve<DeviceSnmpData>();
            // The second argument sets the amplifier's name, which is read back below as
            // globalInfo.Name.
            using (var amplifier = TestBed.StartAmplifier("127.0.0.12", "SP2L"))
            {
                // The values are stored before the readers run, so each assertion below traces one
                // OID through to one property of the info objects.
                amplifier[TestBed.Oid("Location")] = "Stage left";
                amplifier[TestBed.Oid("ReceiverBundle")] = 33;
                amplifier[TestBed.Oid("Delay_Delay1")] = 480;
                amplifier[TestBed.Oid("ParametricEQ8_Gain")] = 1234;
                amplifier[TestBed.Oid("Delay_Clip1")] = 1;
                amplifier[TestBed.Oid("XlrMeter_Level")] = 77;

                GlobalInfo globalInfo;
                DeviceDspInfo dspInfo;
                DeviceStatusInfo statusInfo;
                bool globalError, dspError, statusError;
                snmpData.GetGlobalInformation("127.0.0.12", out globalInfo, out globalError);
                snmpData.GetDspInformation("127.0.0.12", out dspInfo, out dspError);
                snmpData.GetStatusInformation("127.0.0.12", out statusInfo, out statusError);

                Assert.False(globalError || dspError || statusError);
                Assert.Equal("SP2L", globalInfo.Name);
                Assert.Equal("Stage left", globalInfo.Location);
                Assert.Equal(33, globalInfo.ReceiverBundle);
                Assert.Equal(480, dspInfo.Delay_Delay1);
                Assert.Equal(1234, dspInfo.ParametricEQ8_Gain);
                Assert.Equal(1, statusInfo.Delay_Clip1);
                Assert.Equal(77, statusInfo.XlrMeter_Level);
                // The status object also carries the address it was read from.
                Assert.Equal("127.0.0.12", statusInfo.IPAddress);
            }

            // Nothing answers at this address: the error flag is set and nothing is thrown.
            GlobalInfo silentInfo;
            bool silentError;
            snmpData.GetGlobalInformation("127.0.0.19", out silentInfo, out silentError);
            Assert.True(silentError);
            Assert.Null(silentInfo);
        }

        [Fact]
        public void APresetSavedFromOneAmplifierRestoresAnotherAndSendsItsValues()
        {
            TestBed.BuildContainer();
            using (var first = TestBed.StartAmplifier("127.0.0.13"))
            using (var second = TestBed.StartAmplifier("127.0.0.14"))
            {
                // Two separate simulated amplifiers hold separate raw stores, so what reaches
                // second can only come from the preset.
                var source = Connect("127.0.0.13", "0011AABB0013");
                var target = Connect("127.0.0.14", "0011AABB0014");
                // Both units are fresh (every raw value 0), so the compressor's attack reads
                // infinite and is saved as "-INF"; the elements after it must load as well.
                source.GetControl<RouterControl>("XlrOutput").Output = 3;
                source.GetControl<DelayControl>("Delay").Delay = 12.5;
                source.GetControl<ParametricControl>("ParametricEQ8").Gain = 4;

                // GetPreset supplies the elements, and the test wraps them in a cobramote_preset
                // root.
                var preset = new XDocument(new XElement("cobramote_preset", source.GetPreset()));
                // The preset file reads the same whatever the culture of the machine loading it.
                TestBed.InCulture("de-DE", () => target.LoadPreset(XDocument.Parse(preset.ToString())));

                Assert.Equal(3, target.GetControl<RouterControl>("XlrOutput").Output);
                // The expected value is the delay as source reads it back, not 12.5, because both
                // sides pass through the same raw rounding.
                Assert.Equal(source.GetControl<DelayControl>("Delay").Delay, target.GetControl<DelayControl>("Delay").Delay);
                // Compared to 3 decimal places.
                Assert.Equal(source.GetControl<ParametricControl>("ParametricEQ8").Gain, target.GetControl<ParametricControl>("ParametricEQ8").Gain, 3);
                // Loading the preset must also write the raw values to the target amplifier, not
                // just set the controls.
                Assert.Equal(3, second[TestBed.Oid("XlrOutput_Out")]);
                Assert.Equal(first[TestBed.Oid("Delay_Delay1")], second[TestBed.Oid("Delay_Delay1")]);
                Assert.Equal(first[TestBed.Oid("ParametricEQ8_Gain")], second[TestBed.Oid("ParametricEQ8_Gain")]);
                // After the load the target is still expected to be online.
                Assert.Equal(DeviceState.Online, target.AmpState);
            }
        }

        [Fact]
        public void ManufacturerReadingPublishesEveryManufacturerValue()
        {
            TestBed.BuildContainer();
            var constants = IoC.Resolve<DeviceConstants>();
            var oids = constants.GetManufacturerList();
            // One property per manufacturer OID, named by its control name and starting at raw
            // value 0.
            var properties = oids.Select(oid => new DeviceProperty(constants.GetControlNameFrom(oid), 0)).ToArray();
            PropertyPublisher.Register(properties);

            using (var amplifier = TestBed.StartAmplifier("127.0.0.15"))
            {
                for (var i = 0; i < oids.Count; i++)
                {
                    // Each OID gets a distinct value, i + 1, so a value that lands on the wrong
                    // property shows up in the sequence check below.
                    amplifier[oids[i]] = i + 1;
                }

                IoC.Resolve<IDeviceService>().ReadManufacturerValues("127.0.0.15");

                // The band-pass design runs under a comma-decimal culture too and sends its
                // coefficients.
                var lowPass = new BandPassControl("127.0.0.15", "C1LowPass", false);
                TestBed.InCulture("de-DE", () => lowPass.Frequency = 1000);
                // Only a nonzero B1 coefficient is required, not any particular value.
                Assert.NotEqual(0, amplifier[TestBed.Oid("C1LowPass_B1")]);
            }

            // The properties keep their values after the amplifier is disposed, so these checks
            // run outside the using block.
            Assert.True(oids.Count > 194);
            // Property k must hold k + 1; for example, the third OID's property holds 3.
            Assert.Equal(Enumerable.Range(1, oids.Count), properties.Select(property => property.RawValue));

            // Nothing answers at this address: the reading reports the error.
            bool error;
            IoC.Resolve<DeviceSnmpData>().GetManufacturerData("127.0.0.19", out error);
            Assert.True(error);
        }
    }
}
