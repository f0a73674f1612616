/*
 * Builds two lookup structures when constructed: a two-way map between control names and OID
 * strings, seeded with six fixed entries and then filled from a "controls" XML file, and a DSP
 * control map plus a list of FIR devices, both read from a second XML file. The constructor fills
 * the name map first and then reads the DSP file twice, once for FIR devices and once for all
 * devices. The fixed name lists are turned into OID lists through the name map, so any name
 * missing from the map comes back as an empty string.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using CobraMote.CobraNet;

namespace CobraMote.CobraMoteDevice
{
    public class DeviceConstants
    {

        /// <summary>
        /// FirParameters must exist before CreateDspControlMap runs, because ProcessFirNodes clears
        /// and refills it. An error reading or parsing either file propagates out of the
        /// constructor.
        /// </summary>
        public DeviceConstants(string controlMapFilename, string dspControlMapFilename)
        {
            FirParameters = new ObservableCollection<FirDevice>();
            CreateControlMap(controlMapFilename);
            CreateDspControlMap(dspControlMapFilename);
        }

        /// <summary>
        /// Assigned only by ProcessAllNodes, which creates the map before adding devices to it.
        /// </summary>
        public DspControlMap CurrentMap
        {
            get { return mCurrentMap; }
        }

        public virtual ObservableCollection<FirDevice> FirParameters { get; private set; }

        /// <summary>
        /// Each step loads and parses the file again. The all-devices query has no type filter, so
        /// FIR devices appear both in FirParameters and in CurrentMap.
        /// </summary>
        private void CreateDspControlMap(string fileToLoad)
        {
            ReadFirNodesFrom(fileToLoad);

            ReadAllNodesFrom(fileToLoad);
        }

        private void ReadFirNodesFrom(string filename)
        {
            XmlDocument document = LoadFile(filename);
            XmlNodeList firNodes = GetFirNodes(document);
            ProcessFirNodes(firNodes);
        }

        private void ReadAllNodesFrom(string filename)
        {
            XmlDocument document = LoadFile(filename);
            XmlNodeList allNodes = GetAllNodes(document);
            ProcessAllNodes(allNodes);
        }

        /// <summary>
        /// Replaces any previous map with a fresh one. Devices are added in document order, each
        /// with its full coefficient list.
        /// </summary>
        private void ProcessAllNodes(XmlNodeList nodes)
        {
            mCurrentMap = new DspControlMap();

            foreach(XmlNode node in nodes)
            {
                DspControlMap.Device device = Mapper.MakeDevice(node);
                device.Coefficients = GetCoefficients(node);
                mCurrentMap.Devices.Add(device);
            }
        }

        /// <summary>
        /// Maps every child node in document order, with no filtering by element name or node type,
        /// so the coefficient count equals the node's child count.
        /// </summary>
        private static List<DspControlMap.Device.Coefficient> GetCoefficients(XmlNode node)
        {
            return node.ChildNodes.Cast<XmlNode>().Select(coefficientNode => Mapper.MakeCoefficient(coefficientNode)).ToList();
        }

        /// <summary>
        /// Clearing first means a repeated call replaces the FIR list instead of appending to it.
        /// </summary>
        private void ProcessFirNodes(XmlNodeList nodes)
        {
            FirParameters.Clear();
            foreach (XmlNode node in nodes)
            {
                FirDevice firParameter = Mapper.MakeFirDevice(node);
                XmlNodeList coefficientNodes = node.ChildNodes;
                List<FirDevice.Coefficient> coefficients = coefficientNodes.Cast<XmlNode>().Select(coefficientNode => Mapper.MakeFirDeviceCoefficient(coefficientNode)).ToList();
                // Only coefficients whose Name begins with "h_" become taps, sorted by ShortName
                // read as an integer rather than as text. For example, ShortNames "10", "2" and
                // "1" give taps in the order 1, 2, 10, where text order would give 1, 10, 2. A
                // ShortName that is not a valid integer makes Convert.ToInt32 throw, and a null
                // Name throws at StartsWith.
                coefficients.Where(x => x.Name.StartsWith("h_")).OrderBy(o => Convert.ToInt32(o.ShortName)).ToList().ForEach(c => firParameter.Taps.Add(c));
                FirParameters.Add(firParameter);
            }
        }

        /// <summary>
        /// With XmlResolver set to null, external DTDs and entities referenced by the file are not
        /// fetched. The whole file is read into memory as text before parsing.
        /// </summary>
        private static XmlDocument LoadFile(string fileToLoad)
        {
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.LoadXml(File.ReadAllText(fileToLoad));
            return doc;
        }

        private static XmlNodeList GetAllNodes(XmlDocument doc)
        {
            // The leading // matches dsp_conductor_control_map at any depth and selects every
            // device element regardless of its type attribute.
            return doc.SelectNodes("//dsp_conductor_control_map/devices/device");
        }

        private XmlNodeList GetFirNodes(XmlDocument doc)
        {
            var mapName = doc.SelectSingleNode("//dsp_conductor_control_map/info/project_name").Attributes["value"].Value;
            // Attribute comparison in XPath is exact and case-sensitive, so only type="filter_FIR"
            // qualifies.
            return doc.SelectNodes("//dsp_conductor_control_map/devices/device[@type = 'filter_FIR']");
        }

        private void CreateControlMap(string fileToLoad)
        {
            // These entries are added before the file is read, and AddToMap keeps the first value
            // for a key, so a file control with the same name or OID cannot replace them.
            AddToMap("Name", "1.3.6.1.2.1.1.5.0");
            AddToMap("Location", "1.3.6.1.2.1.1.6.0");
            AddToMap("TransmitterBundle", "1.3.6.1.4.1.2680.1.1.7.1.1.2.1");
            AddToMap("TransmitterActive", "1.3.6.1.4.1.2680.1.1.7.1.1.9.1");
            AddToMap("ReceiverBundle", "1.3.6.1.4.1.2680.1.1.6.1.1.2.1");
            AddToMap("ReceiverActive", "1.3.6.1.4.1.2680.1.1.6.1.1.6.1");
            // The root element must be named "controls". A control element without a name or oid
            // attribute makes .Value throw on a null attribute.
            var controls = XDocument.Load(fileToLoad).Element("controls").Elements("control");

            foreach (var control in controls)
            {
                AddToMap(control.Attribute("name").Value, control.Attribute("oid").Value);
            }
        }

        private void AddToMap(string controlName, string oid)
        {
            // Each direction uses TryAdd, which ignores duplicates independently. For example, if
            // names A and B share one OID, both names map to it, but that OID maps back only to A.
            mControlToOidMap.TryAdd(controlName, oid);
            mOidToControlMap.TryAdd(oid, controlName);
        }

        internal string GetOidFrom(string controlName)
        {
            // An unknown name returns string.Empty instead of throwing, so callers get one result
            // per input name even when a name is not mapped.
            return mControlToOidMap.ContainsKey(controlName) ? mControlToOidMap[controlName] : string.Empty;
        }

        internal string GetControlNameFrom(string oid)
        {
            return mOidToControlMap.ContainsKey(oid) ? mOidToControlMap[oid] : string.Empty;
        }

        private IEnumerable<string> GetOidListFrom(IEnumerable<string> controlNames)
        {
            // The result is lazy and keeps the input order and count, and an unmapped name yields
            // an empty string in its position. Callers materialize it with ToList.
            return controlNames.Select(GetOidFrom);
        }

        private static IEnumerable<string> GetGlobalList()
        {
            yield return "Name";
            yield return "Location";
            yield return "TransmitterBundle";
            yield return "TransmitterActive";
            yield return "ReceiverBundle";
            yield return "ReceiverActive";
        }

        public List<string> CobraNetGlobalList()
        {
            // Every name here was seeded in CreateControlMap, so this list never contains an empty
            // entry.
            return GetOidListFrom(GetGlobalList()).ToList();
        }

        private static IEnumerable<string> GetStatusList()
        {
            yield return "InputMeter_Level";
            yield return "MuxMeter_Level";
            yield return "LowMeter_Level";
            yield return "MidMeter_Level";
            yield return "HighMeter_Level";
            yield return "XlrMeter_Level";
            yield return "Compressor_Reduction";
            yield return "Compressor_Region";
            yield return "TransmitterActive";
            yield return "ReceiverActive";
            yield return "DspGain_Clip";
            yield return "ParametricEQ1_Clip";
            yield return "ParametricEQ2_Clip";
            yield return "ParametricEQ3_Clip";
            yield return "ParametricEQ4_Clip";
            yield return "ParametricEQ5_Clip";
            yield return "ParametricEQ6_Clip";
            yield return "ParametricEQ7_Clip";
            yield return "ParametricEQ8_Clip";
            yield return "LowShelf_Clip";
            yield return "HighShelf_Clip";
            yield return "Delay_Clip1";
            yield return "Monitor_Read";
            yield return "C1Compressor_Reduction";
            yield return "C1Compressor_Region";
            yield return "C2Compressor_Reduction";
            yield return "C2Compressor_Region";
            yield return "C3Compressor_Reduction";
            yield return "C3Compressor_Region";
            yield return "ExitCompressor_Reduction";
            yield return "ExitCompressor_Region";
        }

        /// <summary>
        /// Some names, such as Monitor_Read, DspGain_Clip and the Compressor entries, also appear
        /// in the DSP list, so the same OID can be requested through more than one list.
        /// </summary>
        public List<string> StatusInformationList()
        {
            return GetOidListFrom(GetStatusList()).ToList();
        }

        /// <summary>
        /// These 34 names, together with the 32 parametric names, match the field names of
        /// DeviceDspInfo one for one.
        /// </summary>
        private static IEnumerable<string> GetDspList()
        {
             yield return "DspOutput_Out";
             yield return "AmplifierOutput1_Out";
             yield return "AmplifierOutput2_Out";
             yield return "AmplifierOutput3_Out";
             yield return "XlrOutput_Out";
             yield return "Monitor_Read";
             yield return "CobraNetOutput1_Out";
             yield return "CobraNetOutput2_Out";
             yield return "CobraNetOutput3_Out";
             yield return "CobraNetOutput4_Out";
             yield return "CobraNetOutput5_Out";
             yield return "CobraNetOutput6_Out";
             yield return "CobraNetOutput7_Out";
             yield return "CobraNetOutput8_Out";
             yield return "DspGain_Gain";
             yield return "DspGain_Clip";
             yield return "XlrGain_Gain";
             yield return "XlrGain_Clip";
             yield return "SineWave_Omega";
             yield return "SineWave_Gain";
             yield return "PinkNoise_Gain";
             yield return "LowShelf_Amplitude";
             yield return "LowShelf_Gain";
             yield return "HighShelf_Amplitude";
             yield return "HighShelf_Gain";
             yield return "Delay_Delay1";
             yield return "Compressor_Attack";
             yield return "Compressor_Ratio";
             yield return "Compressor_Reduction";
             yield return "Compressor_Release";
             yield return "Compressor_SoftKnee";
             yield return "Compressor_Threshold";
             yield return "Compressor_Region";
             yield return "Compressor_Bypass";
        }

        public List<string> DspInformationList()
        {
            return GetOidListFrom(GetDspList()).ToList();
        }

        private static IEnumerable<string> GetParametricList()
        {
            yield return "ParametricEQ1_Amplitude";
            yield return "ParametricEQ1_Gain";
            yield return "ParametricEQ1_Bandwidth";
            yield return "ParametricEQ1_Clip";
            yield return "ParametricEQ2_Amplitude";
            yield return "ParametricEQ2_Gain";
            yield return "ParametricEQ2_Bandwidth";
            yield return "ParametricEQ2_Clip";
            yield return "ParametricEQ3_Amplitude";
            yield return "ParametricEQ3_Gain";
            yield return "ParametricEQ3_Bandwidth";
            yield return "ParametricEQ3_Clip";
            yield return "ParametricEQ4_Amplitude";
            yield return "ParametricEQ4_Gain";
            yield return "ParametricEQ4_Bandwidth";
            yield return "ParametricEQ4_Clip";
            yield return "ParametricEQ5_Amplitude";
            yield return "ParametricEQ5_Gain";
            yield return "ParametricEQ5_Bandwidth";
            yield return "ParametricEQ5_Clip";
            yield return "ParametricEQ6_Amplitude";
            yield return "ParametricEQ6_Gain";
            yield return "ParametricEQ6_Bandwidth";
            yield return "ParametricEQ6_Clip";
            yield return "ParametricEQ7_Amplitude";
            yield return "ParametricEQ7_Gain";
            yield return "ParametricEQ7_Bandwidth";
            yield return "ParametricEQ7_Clip";
            yield return "ParametricEQ8_Amplitude";
            yield return "ParametricEQ8_Gain";
            yield return "ParametricEQ8_Bandwidth";
            yield return "ParametricEQ8_Clip";
        }

        public List<string> ParametricEqList()
        {
            return GetOidListFrom(GetParametricList()).ToList();
        }

        /// <summary>
        /// Keys come from the map itself, so every lookup succeeds. None of the six seeded names
        /// match these prefixes, so the result comes only from the control file. The prefix test is
        /// broad: "C1" also matches a key such as "C10Gain". ConcurrentDictionary does not
        /// guarantee an enumeration order, so the order of this list is not fixed.
        /// </summary>
        public List<string> GetManufacturerList()
        {
            IEnumerable<string> filtered = mControlToOidMap.Where(c => c.Key.StartsWith("EntryDelay") || c.Key.StartsWith("ExitCompressor") || c.Key.StartsWith("C1") || c.Key.StartsWith("C2") || c.Key.StartsWith("C3")).Select(c => c.Key);

            return GetOidListFrom(filtered).ToList();
        }

        /// <summary>
        /// Written only during construction through AddToMap. The two dictionaries can differ in
        /// size when names or OIDs repeat.
        /// </summary>
        private readonly ConcurrentDictionary<string, string> mControlToOidMap = new ConcurrentDictionary<string, string>();
        private readonly ConcurrentDictionary<string, string> mOidToControlMap = new ConcurrentDictionary<string, string>();
        private DspControlMap mCurrentMap;
    }
}
