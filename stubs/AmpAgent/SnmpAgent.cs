// Stand-in for the networked amplifier (a device that cannot be had here), for tests and runs on loopback.
namespace AmpAgent
{
    using System;
    using System.Collections.Concurrent;
    using System.Collections.Generic;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using System.Xml.Linq;

    using Lextm.SharpSnmpLib;

    /// <summary>
    /// A plain SNMPv1 agent on UDP port 161 serving every OID of the given map files (INTEGER 0 at
    /// first) plus the global amplifier OIDs. Get and Set are answered; the community is not checked.
    /// </summary>
    public sealed class SnmpAgent : IDisposable
    {
        private const int NoSuchName = 2;
        private const int BadValue = 3;

        private static readonly string[] GlobalIntegerOids =
        {
            "1.3.6.1.4.1.2680.1.1.7.1.1.2.1",
            "1.3.6.1.4.1.2680.1.1.7.1.1.9.1",
            "1.3.6.1.4.1.2680.1.1.6.1.1.2.1",
            "1.3.6.1.4.1.2680.1.1.6.1.1.6.1"
        };

        private readonly string mIpAddress;
        private readonly ConcurrentDictionary<string, object> mTable = new ConcurrentDictionary<string, object>();
        private UdpClient mSocket;
        private Thread mThread;
        private volatile bool mStopping;

        public SnmpAgent(string ipAddress, string model, IEnumerable<string> mapFiles)
        {
            mIpAddress = ipAddress;
            foreach (string file in mapFiles)
            {
                foreach (XAttribute oid in XDocument.Load(file).Root.DescendantsAndSelf().Attributes("oid"))
                {
                    mTable.TryAdd(oid.Value.Trim().TrimStart('.'), 0);
                }
            }

            mTable["1.3.6.1.2.1.1.5.0"] = model;
            mTable["1.3.6.1.2.1.1.6.0"] = "Stand-in at " + ipAddress;
            foreach (string oid in GlobalIntegerOids)
            {
                mTable[oid] = 0;
            }
        }

        /// <summary>
        /// The stored value (int or string) of a dotted OID without a leading dot; null if unknown.
        /// </summary>
        public object this[string oid]
        {
            get
            {
                object value;
                return mTable.TryGetValue(oid, out value) ? value : null;
            }

            set
            {
                mTable[oid] = value;
            }
        }

        /// <summary>
        /// Binds ipAddress:161 and serves requests on a background thread.
        /// </summary>
        public void Start()
        {
            mSocket = new UdpClient(new IPEndPoint(IPAddress.Parse(mIpAddress), 161));
            mThread = new Thread(Serve) { IsBackground = true, Name = "AmpAgent " + mIpAddress };
            mThread.Start();
        }

        public void Dispose()
        {
            mStopping = true;
            mThread?.Join();
            mSocket?.Close();
        }

        private void Serve()
        {
            while (!mStopping)
            {
                try
                {
                    if (!mSocket.Client.Poll(100000, SelectMode.SelectRead))
                    {
                        continue;
                    }

                    var sender = new IPEndPoint(IPAddress.Any, 0);
                    byte[] reply = Handle(mSocket.Receive(ref sender));
                    if (reply != null)
                    {
                        mSocket.Send(reply, reply.Length, sender);
                    }
                }
                catch (SocketException)
                {
                    // A failed receive or send (e.g. the peer went away) drops that datagram only.
                }
            }
        }

        private byte[] Handle(byte[] datagram)
        {
            SnmpMessage request;
            try
            {
                request = SnmpMessage.Decode(datagram);
            }
            catch (SharpSnmpException)
            {
                return null;
            }

            // Only Get and Set are served here: a GetNextRequest, and any other PDU, gets no
            // reply, so a client waits until its timeout. An SNMPv1 agent must answer
            // GetNextRequest.
            if (request.PduType != SnmpMessage.GetRequest && request.PduType != SnmpMessage.SetRequest)
            {
                return null;
            }

            var response = new SnmpMessage
            {
                Version = request.Version,
                Community = request.Community,
                PduType = SnmpMessage.GetResponse,
                RequestId = request.RequestId,
                Variables = request.Variables
            };
            List<string> oids = request.Variables.Select(v => v.Id.ToString().Remove(0, 1)).ToList();
            int unknown = oids.FindIndex(oid => !mTable.ContainsKey(oid));
            int badValue = request.Variables.ToList().FindIndex(v => !(v.Data is Integer32) && !(v.Data is OctetString));
            if (unknown >= 0)
            {
                response.ErrorStatus = NoSuchName;
                response.ErrorIndex = unknown + 1;
            }
            else if (request.PduType == SnmpMessage.GetRequest)
            {
                response.Variables = request.Variables.Select((v, i) => new Variable(v.Id, ToData(mTable[oids[i]]))).ToList();
            }
            else if (badValue >= 0)
            {
                response.ErrorStatus = BadValue;
                response.ErrorIndex = badValue + 1;
            }
            else
            {
                for (int i = 0; i < oids.Count; i++)
                {
                    ISnmpData data = request.Variables[i].Data;
                    mTable[oids[i]] = data is Integer32 ? (object)((Integer32)data).ToInt32() : data.ToString();
                    Console.WriteLine($"SET {mIpAddress} {oids[i]} = {data}");
                }
            }

            return response.Encode();
        }

        private static ISnmpData ToData(object value)
        {
            return value is int ? (ISnmpData)new Integer32((int)value) : new OctetString((string)value);
        }
    }
}
