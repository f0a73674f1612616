/*
 * Turns dotted OID strings into SharpSnmpLib variables and sends them to a device in SNMP get or
 * set requests, one request per call. The set overloads for a single integer, a list of integers
 * and a string all build variable lists, and the get fills an out list with the device's reply.
 */
namespace CobraMote.Snmp
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;

    using global::Lextm.SharpSnmpLib;

    /// <summary>
    /// Wraps SharpSnmpLib for SNMPv1 on port 161 with a 150 ms timeout. All methods return true on
    /// failure, not on success.
    /// </summary>
    public class SnmpService
    {
        public bool SetSnmpIntegerValue(string ipAddress, SnmpSetRequest<int> request)
        {
            // Delegates to the oid-and-value overload, which builds its own one-item list instead
            // of going through SetSnmpVariables.
            return SetSnmpIntegerValue(ipAddress, request.Oid, request.Value);
        }

        /// <summary>
        /// Sends every value in one SNMP set.
        /// </summary>
        public bool SetSnmpIntegerValue(string ipAddress, IList<SnmpSetRequest<int>> requests)
        {
            return SetSnmpVariables(ipAddress, requests.Select(r => new Variable(new ObjectIdentifier(ConvertOid(r.Oid)), new Integer32(r.Value))).ToList());
        }

        public bool SetSnmpStringValue(string ipAddress, SnmpSetRequest<string> request)
        {
            return SetSnmpVariables(ipAddress, new List<Variable> { new Variable(new ObjectIdentifier(ConvertOid(request.Oid)), new OctetString(request.Value)) });
        }

        private static bool SetSnmpVariables(string ipAddress, IList<Variable> variables)
        {
            try
            {
                // Only SharpOperationException becomes a true result; a malformed IP address or
                // OID throws FormatException out to the caller.
                Manager.Set(VersionCode.V1, new IPEndPoint(IPAddress.Parse(ipAddress), 161), new OctetString("private"), variables, 150);
                return false;
            }
            catch (SharpOperationException)
            {
                return true;
            }
        }

        public bool SetSnmpIntegerValue(string ipAddress, string oid, int iValue)
        {
            var returnStatus = false;

            try
            {
                var mySNMP = new Variable(
                    new ObjectIdentifier(ConvertOid(oid)),
                    new Integer32(iValue));
                var mySetList = new List<Variable> { mySNMP };

                Manager.Set(VersionCode.V1, new IPEndPoint(IPAddress.Parse(ipAddress), 161), new OctetString("private"), mySetList, 150);
            }
            catch (SharpOperationException)
            {
                returnStatus = true;
            }

            return returnStatus;
        }

        public bool GetSnmpValues(string ipAddress, IEnumerable<string> oidSet, out IList<Variable> variables)
        {
            var returnStatus = false;
            // Built before the try, so an unparsable OID throws to the caller instead of returning
            // true.
            IList<Variable> myGetList = oidSet.Select(s => new Variable(new ObjectIdentifier(ConvertOid(s)))).ToList();

            try
            {
                variables = Manager.Get(VersionCode.V1, new IPEndPoint(IPAddress.Parse(ipAddress), 161), new OctetString("private"), myGetList, 150);
            }
            catch (SharpSnmpException x)
            {
                // Writes the details of an operation error, or the message of any other SNMP
                // error, to the console; variables is then null, so check the result before using
                // it.
                Console.WriteLine(x is SharpOperationException ? ((SharpOperationException)x).Details : x.Message);
                variables = null;
                returnStatus = true;
            }

            return returnStatus;
        }

        private static uint[] ConvertOid(string sValue)
        {
            string[] split = sValue.Split('.');
            return split.Select(t => Convert.ToUInt32(t)).ToArray();
        }
    }
}
