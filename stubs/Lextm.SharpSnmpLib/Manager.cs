// Stand-in written for this project: a small SNMPv1 client replacing the unserved Lextm.SharpSnmpLib package.
namespace Lextm.SharpSnmpLib
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;

    /// <summary>
    /// Synchronous SNMPv1 Get and Set over UDP.
    /// </summary>
    public static class Manager
    {
        private static int NextRequestId = new Random().Next(1, 1 << 30);

        /// <summary>
        /// Sends a GetRequest and returns the variable bindings of the matching GetResponse.
        /// </summary>
        public static IList<Variable> Get(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            return Request(SnmpMessage.GetRequest, version, endpoint, community, variables, timeout);
        }

        /// <summary>
        /// Sends a SetRequest and returns the variable bindings of the matching GetResponse.
        /// </summary>
        public static IList<Variable> Set(VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            return Request(SnmpMessage.SetRequest, version, endpoint, community, variables, timeout);
        }

        private static IList<Variable> Request(byte pduType, VersionCode version, IPEndPoint endpoint, OctetString community, IList<Variable> variables, int timeout)
        {
            var request = new SnmpMessage
            {
                Version = (int)version,
                Community = community.ToString(),
                PduType = pduType,
                RequestId = Interlocked.Increment(ref NextRequestId) & int.MaxValue,
                Variables = variables.ToList()
            };
            byte[] datagram = request.Encode();
            try
            {
                using (var client = new UdpClient(endpoint.AddressFamily))
                {
                    client.Send(datagram, datagram.Length, endpoint);
                    Stopwatch clock = Stopwatch.StartNew();
                    while (true)
                    {
                        // A timeout of 0 or less throws "timeout" straight after the send, without
                        // reading any reply. In the library, 0 and -1 mean waiting with no time
                        // limit.
                        long remaining = timeout - clock.ElapsedMilliseconds;
                        if (remaining <= 0 || !client.Client.Poll((int)Math.Min(remaining * 1000, int.MaxValue), SelectMode.SelectRead))
                        {
                            if (clock.ElapsedMilliseconds >= timeout)
                            {
                                throw new SharpOperationException("timeout", $"Request timed out after {timeout} ms waiting for {endpoint}.");
                            }

                            continue;
                        }

                        var sender = new IPEndPoint(IPAddress.Any, 0);
                        SnmpMessage response = SnmpMessage.Decode(client.Receive(ref sender));
                        if (response.PduType != SnmpMessage.GetResponse || response.RequestId != request.RequestId)
                        {
                            continue;
                        }

                        if (response.ErrorStatus != 0)
                        {
                            throw new SharpOperationException("error in response", $"{endpoint} replied with error status {response.ErrorStatus}, error index {response.ErrorIndex}.");
                        }

                        return response.Variables.ToList();
                    }
                }
            }
            catch (SocketException ex)
            {
                throw new SharpOperationException("socket error", $"Socket error talking to {endpoint}: {ex.SocketErrorCode} ({ex.Message}).");
            }
        }
    }
}
