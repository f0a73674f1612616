/*
 * Builds device and coefficient objects from control-map XML nodes by reading named attributes.
 * The device builders return null when a node has no attribute collection, while the coefficient
 * builders assume one. A missing attribute makes the indexer return null, so reading .Value throws
 * NullReferenceException. A non-numeric id, offset, signed or fract_bits value makes
 * Convert.ToInt32 throw FormatException.
 */
using System;
using System.Xml;

namespace CobraMote.CobraNet
{
    public static class Mapper
    {
        public static FirDevice MakeFirDevice(XmlNode node)
        {
            // XmlNode.Attributes is null for nodes that are not elements, such as text or comment
            // nodes.
            if (node.Attributes != null)
            {
                return new FirDevice
                           {
                               Id = Convert.ToInt32(node.Attributes["id"].Value),
                               Title = node.Attributes["title"].Value,
                               Path = node.Attributes["path"].Value
                           };
            }

            return null;
        }

        /// <summary>
        /// Reads the same attributes as MakeFirDevice plus "type".
        /// </summary>
        public static DspControlMap.Device MakeDevice(XmlNode node)
        {
            if (node.Attributes != null)
            {
                return new DspControlMap.Device
                           {
                               DeviceID = Convert.ToInt32(node.Attributes["id"].Value),
                               DeviceTitle = node.Attributes["title"].Value,
                               DevicePath = node.Attributes["path"].Value,
                               DeviceType = node.Attributes["type"].Value
                           };
            }

            return null;
        }

        public static DspControlMap.Device.Coefficient MakeCoefficient(XmlNode node)
        {
            // Mode maps exactly "RW" (case-sensitive) to ReadWrite and every other string to
            // ReadOnly. Signed is true only when the attribute parses to 1.
            return new DspControlMap.Device.Coefficient
                       {
                           Name = node.Attributes["name"].Value,
                           Offset = Convert.ToInt32(node.Attributes["offset"].Value),
                           Mode =
                               node.Attributes["mode"].Value == "RW"
                                   ? DspControlMap.Device.Coefficient.AccessMode.ReadWrite
                                   : DspControlMap.Device.Coefficient.AccessMode.ReadOnly,
                           Signed = Convert.ToInt32(node.Attributes["signed"].Value) == 1,
                           FractionalBits = Convert.ToInt32(node.Attributes["fract_bits"].Value),
                           Oid = node.Attributes["oid"].Value
                       };
        }

        /// <summary>
        /// A static delegate field rather than a method. It builds the FIR tap type and, unlike
        /// MakeCoefficient, keeps Mode as the raw attribute string.
        /// </summary>
        public static Func<XmlNode, FirDevice.Coefficient> MakeFirDeviceCoefficient = node => new FirDevice.Coefficient
                                                           {
                                                               Name = node.Attributes["name"].Value,
                                                               Offset = Convert.ToInt32(node.Attributes["offset"].Value),
                                                               Mode = node.Attributes["mode"].Value,
                                                               Signed = Convert.ToInt32(node.Attributes["signed"].Value) == 1,
                                                               FractionalBits = Convert.ToInt32(node.Attributes["fract_bits"].Value),
                                                               Oid = node.Attributes["oid"].Value
                                                           };
    }
}
