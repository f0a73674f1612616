// Stand-in written for this project: a small SNMPv1 client replacing the unserved Lextm.SharpSnmpLib package.
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AmpAgent")]

namespace Lextm.SharpSnmpLib
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// An SNMPv1 message with its BER encoder and decoder (only INTEGER, OCTET STRING, NULL and
    /// OBJECT IDENTIFIER values).
    /// </summary>
    internal sealed class SnmpMessage
    {
        public const byte GetRequest = 0xA0;
        public const byte GetResponse = 0xA2;
        public const byte SetRequest = 0xA3;

        private const byte Sequence = 0x30;

        public int Version { get; set; }

        public string Community { get; set; } = string.Empty;

        public byte PduType { get; set; }

        public int RequestId { get; set; }

        public int ErrorStatus { get; set; }

        public int ErrorIndex { get; set; }

        public IList<Variable> Variables { get; set; } = new List<Variable>();

        public byte[] Encode()
        {
            byte[] bindings = Tlv(Sequence, Variables.Select(v => Tlv(Sequence, EncodeData(v.Id), EncodeData(v.Data))).ToArray());
            byte[] pdu = Tlv(PduType, EncodeInteger(RequestId), EncodeInteger(ErrorStatus), EncodeInteger(ErrorIndex), bindings);
            return Tlv(Sequence, EncodeInteger(Version), Tlv((byte)SnmpType.OctetString, Encoding.UTF8.GetBytes(Community)), pdu);
        }

        /// <summary>
        /// Decodes a datagram; throws SharpSnmpException if it is not a well-formed SNMPv1 message.
        /// </summary>
        public static SnmpMessage Decode(byte[] datagram)
        {
            int position = 0;
            byte[] message = Read(datagram, ref position, Sequence);
            position = 0;
            var result = new SnmpMessage
            {
                Version = DecodeInteger(Read(message, ref position, (byte)SnmpType.Integer32)),
                Community = Encoding.UTF8.GetString(Read(message, ref position, (byte)SnmpType.OctetString))
            };
            byte tag;
            byte[] pdu = Read(message, ref position, out tag);
            // Only PDU tags 0xA0 to 0xA3 (get, get-next, response and set) pass this check.
            // GetBulk, Inform, SNMPv2 trap and Report PDUs, which SharpSnmpLib parses, throw here
            // instead. The version read above is never checked, so every message is decoded with
            // the SNMPv1 layout.
            if (tag < GetRequest || tag > SetRequest)
            {
                throw new SharpSnmpException($"Unsupported PDU type 0x{tag:X2}.");
            }

            result.PduType = tag;
            position = 0;
            result.RequestId = DecodeInteger(Read(pdu, ref position, (byte)SnmpType.Integer32));
            result.ErrorStatus = DecodeInteger(Read(pdu, ref position, (byte)SnmpType.Integer32));
            result.ErrorIndex = DecodeInteger(Read(pdu, ref position, (byte)SnmpType.Integer32));
            byte[] bindings = Read(pdu, ref position, Sequence);
            position = 0;
            while (position < bindings.Length)
            {
                byte[] binding = Read(bindings, ref position, Sequence);
                int inner = 0;
                var id = (ObjectIdentifier)DecodeData((byte)SnmpType.ObjectIdentifier, Read(binding, ref inner, (byte)SnmpType.ObjectIdentifier));
                byte[] value = Read(binding, ref inner, out tag);
                result.Variables.Add(new Variable(id, DecodeData(tag, value)));
            }

            return result;
        }

        private static byte[] Tlv(byte tag, params byte[][] parts)
        {
            int length = parts.Sum(p => p.Length);
            var stream = new MemoryStream();
            stream.WriteByte(tag);
            if (length < 0x80)
            {
                stream.WriteByte((byte)length);
            }
            else
            {
                byte[] size = BigEndian(length).SkipWhile(b => b == 0).ToArray();
                stream.WriteByte((byte)(0x80 | size.Length));
                stream.Write(size, 0, size.Length);
            }

            foreach (byte[] part in parts)
            {
                stream.Write(part, 0, part.Length);
            }

            return stream.ToArray();
        }

        private static byte[] EncodeInteger(int value)
        {
            byte[] bytes = BigEndian(value);
            int skip = 0;
            while (skip < 3 && ((bytes[skip] == 0x00 && bytes[skip + 1] < 0x80) || (bytes[skip] == 0xFF && bytes[skip + 1] >= 0x80)))
            {
                skip++;
            }

            return Tlv((byte)SnmpType.Integer32, bytes.Skip(skip).ToArray());
        }

        private static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value };
        }

        private static byte[] EncodeData(ISnmpData data)
        {
            switch (data.TypeCode)
            {
                case SnmpType.Integer32:
                    return EncodeInteger(((Integer32)data).ToInt32());
                case SnmpType.OctetString:
                    return Tlv((byte)SnmpType.OctetString, ((OctetString)data).GetRaw());
                case SnmpType.Null:
                    return Tlv((byte)SnmpType.Null);
                default:
                    // Every type code other than the three above lands here and is cast to
                    // ObjectIdentifier. A Counter32, Gauge32, TimeTicks or IpAddress value, which
                    // SharpSnmpLib encodes, fails this cast in this stub.
                    uint[] arcs = ((ObjectIdentifier)data).Arcs;
                    var content = new List<byte>();
                    foreach (uint arc in new[] { (arcs[0] * 40) + arcs[1] }.Concat(arcs.Skip(2)))
                    {
                        var digits = new Stack<byte>();
                        digits.Push((byte)(arc & 0x7F));
                        for (uint rest = arc >> 7; rest != 0; rest >>= 7)
                        {
                            digits.Push((byte)(0x80 | (rest & 0x7F)));
                        }

                        content.AddRange(digits);
                    }

                    return Tlv((byte)SnmpType.ObjectIdentifier, content.ToArray());
            }
        }

        /// <summary>
        /// Only INTEGER, OCTET STRING, NULL and OBJECT IDENTIFIER decode. Counter32, Gauge32,
        /// TimeTicks, IpAddress and the other SMI types that SharpSnmpLib reads throw a
        /// SharpSnmpException here.
        /// </summary>
        private static ISnmpData DecodeData(byte tag, byte[] content)
        {
            switch ((SnmpType)tag)
            {
                case SnmpType.Integer32:
                    return new Integer32(DecodeInteger(content));
                case SnmpType.OctetString:
                    return new OctetString(content);
                case SnmpType.Null:
                    return new Null();
                case SnmpType.ObjectIdentifier:
                    var arcs = new List<uint>();
                    ulong arc = 0;
                    for (int i = 0; i < content.Length; i++)
                    {
                        arc = (arc << 7) | (uint)(content[i] & 0x7F);
                        if (arc > uint.MaxValue)
                        {
                            throw new SharpSnmpException("Object identifier arc too large.");
                        }

                        if ((content[i] & 0x80) == 0)
                        {
                            if (arcs.Count == 0)
                            {
                                arcs.Add(arc < 80 ? (uint)arc / 40 : 2);
                                arcs.Add((uint)arc - (arcs[0] * 40));
                            }
                            else
                            {
                                arcs.Add((uint)arc);
                            }

                            arc = 0;
                        }
                        else if (i == content.Length - 1)
                        {
                            throw new SharpSnmpException("Truncated object identifier.");
                        }
                    }

                    if (arcs.Count == 0)
                    {
                        throw new SharpSnmpException("Empty object identifier.");
                    }

                    return new ObjectIdentifier(arcs.ToArray());
                default:
                    throw new SharpSnmpException($"Unsupported data type 0x{tag:X2}.");
            }
        }

        private static int DecodeInteger(byte[] content)
        {
            if (content.Length == 0 || content.Length > 5)
            {
                throw new SharpSnmpException("Bad INTEGER length.");
            }

            long value = (sbyte)content[0];
            for (int i = 1; i < content.Length; i++)
            {
                value = (value << 8) | content[i];
            }

            if (value < int.MinValue || value > int.MaxValue)
            {
                throw new SharpSnmpException("INTEGER out of range.");
            }

            return (int)value;
        }

        private static byte[] Read(byte[] data, ref int position, byte expectedTag)
        {
            byte tag;
            byte[] content = Read(data, ref position, out tag);
            if (tag != expectedTag)
            {
                throw new SharpSnmpException($"Expected tag 0x{expectedTag:X2} but found 0x{tag:X2}.");
            }

            return content;
        }

        private static byte[] Read(byte[] data, ref int position, out byte tag)
        {
            if (data == null || position + 2 > data.Length)
            {
                throw new SharpSnmpException("Truncated message.");
            }

            tag = data[position++];
            int length = data[position++];
            if (length > 0x80 && length <= 0x84)
            {
                int count = length & 0x7F;
                if (position + count > data.Length)
                {
                    throw new SharpSnmpException("Truncated length.");
                }

                length = 0;
                for (int i = 0; i < count; i++)
                {
                    length = (length << 8) | data[position++];
                }
            }
            else if (length >= 0x80)
            {
                throw new SharpSnmpException("Unsupported length form.");
            }

            if (length < 0 || length > data.Length - position)
            {
                throw new SharpSnmpException("Truncated content.");
            }

            var content = new byte[length];
            Array.Copy(data, position, content, 0, length);
            position += length;
            return content;
        }
    }
}
