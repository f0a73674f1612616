using System;
using System.Globalization;
using System.IO;
using System.Threading;
using AmpAgent;
using CobraMote.CobraMoteDevice;
using CobraMote.Infrastructure;
using Xunit;

// The program keeps its services, settings and registries in static state, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace CobraMote.Tests
{
    /// <summary>
    /// Builds the program's container as it starts, and runs the amplifier stand-in on loopback.
    /// </summary>
    internal static class TestBed
    {
        public static void BuildContainer()
        {
            BootStrapper.BuildContainer();
        }

        /// <summary>
        /// Starts the amplifier stand-in on the address, serving the map files the program reads.
        /// </summary>
        public static SnmpAgent StartAmplifier(string ipAddress, string model = "SP3")
        {
            var baseDirectory = AppDomain.CurrentDomain.BaseDirectory;
            var agent = new SnmpAgent(ipAddress, model, new[] { Path.Combine(baseDirectory, "ControlMap-22.xml.sdf"), Path.Combine(baseDirectory, "Cobramote22.xml") });
            agent.Start();
            return agent;
        }

        /// <summary>
        /// Runs the action under the named culture, as on a machine set to it.
        /// </summary>
        public static void InCulture(string name, Action action)
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new CultureInfo(name);
            try
            {
                action();
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        /// <summary>
        /// The OID the program's control map gives the control name.
        /// </summary>
        public static string Oid(string controlName)
        {
            return IoC.Resolve<DeviceConstants>().GetOidFrom(controlName);
        }
    }
}
