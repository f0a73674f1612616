using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CobraMote.CobraMoteDevice;
using CobraMote.CobraNetControls;
using CobraMote.Infrastructure;
using CobraMote.Snmp;
using Lextm.SharpSnmpLib;

namespace CobraMote.Device
{
    /// <summary>
    /// Reads device values over SNMP and maps them onto model objects by field name. Each call
    /// creates its own SnmpService.
    /// </summary>
    public class DeviceSnmpData
    {
        #region SET Methods

        /// <summary>
        ///  Sets a SNMP Integer value (counterpart to GetSnmpInteger).
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="request"></param>
        internal void SetSnmpInteger(string ipAddress, SnmpSetRequest<int> request, out bool error)
        {
            var snmpService = new SnmpService();
            error = snmpService.SetSnmpIntegerValue(ipAddress, request);
        }

        /// <summary>
        /// Sends several integer sets to one device in a single call; error carries the service's
        /// result for the whole list.
        /// </summary>
        internal void SetSnmpInteger(string ipAddress, IList<SnmpSetRequest<int>> vList, out bool error)
        {
            var snmpService = new SnmpService();
            error = snmpService.SetSnmpIntegerValue(ipAddress, vList);
        }

        /// <summary>
        ///  Sets a SNMP String value.
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="request"></param>
        internal void SetSnmpString(string ipAddress, SnmpSetRequest<string> request, out bool error)
        {
            var snmpService = new SnmpService();
            error = snmpService.SetSnmpStringValue(ipAddress, request);
        }

        #endregion

        #region GET Methods

        /// <summary>
        /// Retrieves Global Information for a Particular Device
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="globalInfo"></param>
        internal void GetGlobalInformation(string ipAddress, out GlobalInfo globalInfo, out bool error)
        {
            var snmpService = new SnmpService();
            IList<string> oidList = IoC.Resolve<DeviceConstants>().CobraNetGlobalList();
            IList<Variable> vResults;
            var failed = snmpService.GetSnmpValues(ipAddress, oidList, out vResults);

            error = failed;
            // The flag from GetSnmpValues is true on failure here, so a true value yields null
            // rather than a mapped object.
            globalInfo = failed || vResults.Count != oidList.Count ? null : MapCobraNetGlobalInformation(vResults);
        }


        /// <summary>
        /// Retrieves DSP Information for a Particular Device
        /// </summary>
        /// <param name="ipAddress"></param>
        /// <param name="dspInfo"></param>
        internal void GetDspInformation(string ipAddress, out DeviceDspInfo dspInfo, out bool error)
        {
            var snmpService = new SnmpService();
            IList<string> oidList = IoC.Resolve<DeviceConstants>().DspInformationList();
            IList<Variable> vResults;
            var failed = snmpService.GetSnmpValues(ipAddress, oidList, out vResults);

            error = failed;
            // A short reply yields null even when the flag reports success.
            if (failed || vResults.Count != oidList.Count)
            {
                dspInfo = null;
            }
            else
            {
                dspInfo = MapDspInformation(vResults);
                // Parametric values are mapped onto the same object. That call overwrites error
                // and can set dspInfo back to null, so one failed follow-up discards the DSP
                // values already read.
                GetParametricInformation(ipAddress, ref dspInfo, out error);
            }
        }


        /// <summary>
        /// Maps results to key/value pairs of control name and response for AutoMapping
        /// </summary>
        /// <param name="resultList"></param>
        /// <returns></returns>
        private static IEnumerable<KeyValuePair<string, SnmpResponse>> MapResultsToControl(IEnumerable<Variable> resultList)
        {
            var deviceConstants = IoC.Resolve<DeviceConstants>();
            foreach (Variable vResult in resultList)
            {
                string id = vResult.Id.ToString().Remove(0, 1);

                if (vResult.Data.TypeCode == SnmpType.OctetString)
                    yield return new KeyValuePair<string, SnmpResponse>(
                        deviceConstants.GetControlNameFrom(id), new SnmpResponse(id, SnmpResponseType.StringValue) { StringValue = vResult.Data.ToString() });

                if (vResult.Data.TypeCode == SnmpType.Integer32)
                    yield return new KeyValuePair<string, SnmpResponse>(
                        deviceConstants.GetControlNameFrom(id), new SnmpResponse(id, SnmpResponseType.IntegerValue) { IntegerValue = ((Integer32)vResult.Data).ToInt32() });
            }
        }

        /// <summary>
        /// Adds parametric EQ values to an existing DeviceDspInfo. The object is ref because a
        /// failed or short reply replaces it with null.
        /// </summary>
        internal void GetParametricInformation(string ipAddress, ref DeviceDspInfo dspInfo, out bool error)
        {
            var snmpService = new SnmpService();
            IList<string> oidList = IoC.Resolve<DeviceConstants>().ParametricEqList();
            IList<Variable> vResults;
            var failed = snmpService.GetSnmpValues(ipAddress, oidList, out vResults);

            error = failed;
            if (failed || vResults.Count != oidList.Count)
            {
                dspInfo = null;
            }
            else
            {
                MapParametricInformation(ref dspInfo, vResults);
            }
        }

        /// <summary>
        /// Extension method to map results based on objects with fields containing the same name
        /// as the keys in the valueMap parameter.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="itemToMap"></param>
        /// <param name="valueMap"></param>
        private static void AutoMapper<T>(T itemToMap, ConcurrentDictionary<string, SnmpResponse> valueMap)
        {
            Type itemToMapType = itemToMap.GetType();
            var fields = itemToMapType.GetFields();
            foreach (FieldInfo field in fields)
            {
                if (valueMap.ContainsKey(field.Name))
                {
                    SnmpResponse response = valueMap[field.Name];
                    if (response.ResponseType == SnmpResponseType.IntegerValue)
                        field.SetValue(itemToMap, response.IntegerValue);

                    if (response.ResponseType == SnmpResponseType.StringValue)
                        field.SetValue(itemToMap, response.StringValue);
                }
            }
        }

        /// <summary>
        /// TryAdd keeps the first response for a control name, so a later duplicate name is dropped
        /// without notice.
        /// </summary>
        private static ConcurrentDictionary<string, SnmpResponse> GetValueMap(IEnumerable<Variable> vResults)
        {
            var valueMap = new ConcurrentDictionary<string, SnmpResponse>();

            MapResultsToControl(vResults).ForEach(pair => valueMap.TryAdd(pair.Key, pair.Value));

            return valueMap;
        }

        private static void MapParametricInformation(ref DeviceDspInfo dspInfo, IEnumerable<Variable> vResults)
        {
            ConcurrentDictionary<string, SnmpResponse> valueMap = GetValueMap(vResults);
            AutoMapper<DeviceDspInfo>(dspInfo, valueMap);
        }

        internal void GetStatusInformation(string ipAddress, out DeviceStatusInfo statusInfo, out bool error)
        {
            var snmpService = new SnmpService();

            // Empty entries are removed before the request, so the count check below compares
            // against the filtered list.
            List<string> oidList =
                IoC.Resolve<DeviceConstants>().StatusInformationList().Where(x => !String.IsNullOrEmpty(x)).ToList();
            IList<Variable> vResults;
            var failed = snmpService.GetSnmpValues(ipAddress, oidList, out vResults);

            error = failed;
            statusInfo = failed || vResults.Count != oidList.Count ? null : MapStatusInformation(ipAddress, vResults);
        }

        /// <summary>
        /// Sequentially iterates through a list of SNMP results, mapping the values to a dictionary having the
        /// item's ControlName for the key and an SnmpResponse object for its value.  Once this is mapped from the
        /// SNMP variables, it maps the dictionary's values to a new GlobalInfo object and returns it.
        /// </summary>
        /// <param name="vResults"></param>
        /// <returns></returns>
        private static GlobalInfo MapCobraNetGlobalInformation(IEnumerable<Variable> vResults)
        {
            ConcurrentDictionary<string, SnmpResponse> valueMap = GetValueMap(vResults);

            var globalInfo = new GlobalInfo();
            AutoMapper<GlobalInfo>(globalInfo, valueMap);
            return globalInfo;
        }


        /// <summary>
        /// Sequentially iterates through a list of SNMP results, mapping the values to a dictionary having the
        /// item's ControlName for the key and an SnmpResponse object for its value.  Once this is mapped from the
        /// SNMP variables, it maps the dictionary's values to a new DeviceDspInfo object and returns it.
        /// </summary>
        /// <param name="vResults"></param>
        /// <returns></returns>
        private static DeviceDspInfo MapDspInformation(IEnumerable<Variable> vResults)
        {
            ConcurrentDictionary<string, SnmpResponse> valueMap = GetValueMap(vResults);

            var dspInfo = new DeviceDspInfo();
            AutoMapper<DeviceDspInfo>(dspInfo, valueMap);
            return dspInfo;
        }

        /// <summary>
        /// Sequentially iterates through a list of SNMP results, mapping the values to a dictionary having the
        /// item's ControlName for the key and an SnmpResponse object for its value.  Once this is mapped from the
        /// SNMP variables, it maps the dictionary's values to a new StatusInfo object and returns it.
        /// </summary>
        /// <param name="vResults"></param>
        /// <returns></returns>
        private static DeviceStatusInfo MapStatusInformation(string ipAddress, IEnumerable<Variable> vResults)
        {
            ConcurrentDictionary<string, SnmpResponse> valueMap = GetValueMap(vResults);

            var statusInfo = new DeviceStatusInfo();
            AutoMapper<DeviceStatusInfo>(statusInfo, valueMap);
            // IPAddress is set after mapping so a mapped field of the same name cannot replace it.
            statusInfo.IPAddress = ipAddress;
            return statusInfo;
        }
        #endregion

        /// <summary>
        /// Reads the manufacturer values from the device in batches and publishes each value
        /// as a property change notification.
        /// </summary>
        /// <param name="ipAddress"></param>
        internal void GetManufacturerData(string ipAddress, out bool error)
        {
            var snmpService = new SnmpService();
            IList<string> oidList = IoC.Resolve<DeviceConstants>().GetManufacturerList();
            IList<Variable> vResults;
            var tempOList = new List<string>();
            var slim = new AutoResetEvent(false);

            // Requests are sent in batches. The first batch goes at i = 8 with nine OIDs; after
            // that a batch goes every eight, at i = 16, 24 and so on, and a final batch is forced
            // at the last index, so the tail of the list is requested too.
            for (int i = 0; i < oidList.Count; i++)
            {
                tempOList.Add(oidList[i]);

                if (i % 8 == 0 && i > 0 || i == oidList.Count - 1)
                {
                    var failed = snmpService.GetSnmpValues(ipAddress, tempOList, out vResults);
                    // On a failed or short batch the list is not cleared, so those OIDs are
                    // requested again with the next batch.
                    if (failed || vResults.Count != tempOList.Count) continue;
                    ConcurrentDictionary<string, SnmpResponse> valueMap = GetValueMap(vResults);
                    foreach (var pair in valueMap)
                        PropertyPublisher.Publish(pair.Key, pair.Value.IntegerValue);

                    tempOList.Clear();
                    // The event is never signaled, so WaitOne acts as a 15 ms pause between
                    // batches.
                    slim.WaitOne(15);

                }
            }
            // Reports an error when OIDs of a failed or short batch were never read again.
            error = tempOList.Count > 0;
        }

    }

    /// <summary>
    /// Records one monitored device and its refresh state. IP and MAC are fixed at construction.
    /// </summary>
    public sealed class DeviceSubscription
    {
        public DeviceSubscription(string ipAddress, string macAddress, DeviceState ampState)
        {
            IPAddress = ipAddress;
            MacAddress = macAddress;
            CurrentState = ampState;
        }

        public string IPAddress { get; private set; }
        public string MacAddress { get; private set; }
        public bool RefreshValues { get; set; }
        public DateTime RefreshTime { get; set; }
        public DeviceState CurrentState { get; set; }

        public override string ToString()
        {
            return String.Format("IP Address = {0}, MAC Address = {1}, Amp State = {2}", IPAddress, MacAddress, CurrentState);
        }
    }
}
