/*
 * Checks the network scan, live status polling and the DSP save against simulated amplifiers on
 * loopback addresses. The scan finds amplifiers through the COBRANET_DEVICES environment variable,
 * a comma-separated list of MAC=IP pairs. It adds only the models it knows, at most once each,
 * places each one in its stored group and loads its DSP values. The polling test runs on its own
 * thread, because the poller queues work on the dispatcher of the thread that built the service.
 * PushFrames then pumps that dispatcher for a fixed time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Threading;
using CobraMote.AmpControls;
using CobraMote.CobraMoteDevice;
using CobraMote.CobraNet;
using CobraMote.CobraNetControls;
using CobraMote.Device;
using CobraMote.Infrastructure;
using CobraMote.Model;
using Xunit;

namespace CobraMote.Tests
{
    public class NetworkScanTests
    {
        /// <summary>
        /// Lets the dispatcher of this thread run its queued jobs for the given time.
        /// </summary>
        private static void PushFrames(int milliseconds)
        {
            // PushFrame runs the dispatcher loop until the frame's Continue becomes false, which
            // the one-shot timer does after the given time.
            var frame = new DispatcherFrame();
            using (new Timer(state => frame.Continue = false, null, milliseconds, Timeout.Infinite))
            {
                Dispatcher.PushFrame(frame);
            }
        }

        [Fact]
        public void ScanAddsTheAmplifierInItsStoredGroupWithItsDspValues()
        {
            // The group is stored before the container is built and lists the MAC with colons,
            // while the variable below gives it without them. The scan is expected to match the
            // two forms anyway.
            var group = new Group { ID = new Guid("6F1D2A52-7C11-4E0B-9B7E-2C3B5D0A0021"), Name = "Balcony" };
            group.AmpMacAddressSet.Add("00:11:AA:BB:00:21");
            new GroupRepository().AddGroup(group);
            TestBed.BuildContainer();
            var deviceService = IoC.Resolve<IDeviceService>();
            Environment.SetEnvironmentVariable("COBRANET_DEVICES", "0011AABB0021=127.0.0.21");

            using (var amplifier = TestBed.StartAmplifier("127.0.0.21"))
            {
                amplifier[TestBed.Oid("Delay_Delay1")] = 480;
                deviceService.ScanNetwork(UserMode.Installer);
                // The second scan must not add the same amplifier again, as Assert.Single below
                // requires.
                deviceService.ScanNetwork(UserMode.Installer);
            }

            var device = Assert.Single(deviceService.DeviceCollection);
            Assert.Equal("127.0.0.21", device.IPAddress);
            Assert.Equal(DeviceModel.SP3, device.DeviceModel);
            Assert.Equal(group.ID, device.GroupID);
            // Raw 480 reads back as 479.5 / 48, about 9.98958, compared to 6 decimal places.
            Assert.Equal(479.5 / 48, device.GetControl<DelayControl>("Delay").Delay, 6);
        }

        [Fact]
        public void ScanSkipsUnknownModelsAndSilentAddresses()
        {
            TestBed.BuildContainer();
            var deviceService = IoC.Resolve<IDeviceService>();
            Environment.SetEnvironmentVariable("COBRANET_DEVICES", "0011AABB0022=127.0.0.22,0011AABB0023=127.0.0.23");

            using (TestBed.StartAmplifier("127.0.0.22", "Mixer"))
            {
                deviceService.ScanNetwork(UserMode.Installer);
            }

            Assert.Empty(deviceService.DeviceCollection);
        }

        [Fact]
        public void LiveStatusReachesTheControlsAndTheMuxStepIsWrittenBack()
        {
            Environment.SetEnvironmentVariable("COBRANET_DEVICES", "0011AABB0024=127.0.0.24");
            // These are written on the worker thread and read after Join, which guarantees that
            // the writes are visible.
            double level = 0;
            object muxWrite = null;

            using (var amplifier = TestBed.StartAmplifier("127.0.0.24"))
            {
                // The poller queues its jobs on the dispatcher of the thread that built the
                // service, so that thread is a fresh one here, running nothing else.
                var uiThread = new Thread(() =>
                {
                    TestBed.BuildContainer();
                    var deviceService = IoC.Resolve<IDeviceService>();
                    deviceService.ScanNetwork(UserMode.Installer);
                    // Set after the scan, so only the poller can carry this value to the control.
                    amplifier[TestBed.Oid("XlrMeter_Level")] = 1 << 30;

                    // Gives the poller 1.5 seconds of dispatcher time to run its queued reads and
                    // writes.
                    PushFrames(1500);

                    level = Assert.Single(deviceService.DeviceCollection).GetControl<MeterControl>("XlrMeter").Level;
                    muxWrite = amplifier[TestBed.Oid("Monitor_Write")];
                });
                uiThread.Start();
                uiThread.Join();
            }

            // 1 << 30 is half of 2^31, and the expected level is the meter conversion of 0.5.
            Assert.Equal(CobraNetConversions.MeterRmsFromCobraNetValue(0.5), level);
            // The mux steps from channel one current to channel two current (GPIO bit 8).
            Assert.Equal(1 << 8, muxWrite);
        }

        [Fact]
        public void DspSaveReportsProgressAndThenCompletes()
        {
            var firmware = new Firmware("127.0.0.25");
            var progress = new List<int>();
            var complete = new ManualResetEventSlim();
            // The handler records Current each time progress is reported.
            firmware.ProgressChanged += (sender, e) => progress.Add(firmware.Current);
            firmware.Complete += (sender, e) => complete.Set();

            firmware.Start();

            // Waits at most 5 seconds for Complete.
            Assert.True(complete.Wait(5000));
            Assert.NotEmpty(progress);
            // Requires progress to have grown from the first report to the last.
            Assert.True(progress.Last() > progress.First());
        }
    }
}
