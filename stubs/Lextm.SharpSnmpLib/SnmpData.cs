// Stand-in written for this project: a small SNMPv1 client replacing the unserved Lextm.SharpSnmpLib package.
namespace Lextm.SharpSnmpLib
{
    using System;
    using System.Linq;
    using System.Text;

    /// <summary>
    /// SNMP protocol version; the value is the version number sent on the wire.
    /// </summary>
    public enum VersionCode
    {
        V1 = 0
    }

    /// <summary>
    /// SNMP data types; the values are the BER tag bytes.
    /// </summary>
    public enum SnmpType
    {
        Integer32 = 0x02,
        OctetString = 0x04,
        Null = 0x05,
        ObjectIdentifier = 0x06
    }

    /// <summary>
    /// A value carried in a variable binding.
    /// </summary>
    public interface ISnmpData
    {
        SnmpType TypeCode { get; }
    }

    /// <summary>
    /// A signed 32-bit INTEGER.
    /// </summary>
    public sealed class Integer32 : ISnmpData
    {
        private readonly int mValue;

        public Integer32(int value)
        {
            mValue = value;
        }

        public SnmpType TypeCode => SnmpType.Integer32;

        public int ToInt32()
        {
            return mValue;
        }

        public override string ToString()
        {
            return mValue.ToString();
        }
    }

    /// <summary>
    /// An OCTET STRING; text is sent as UTF-8 bytes.
    /// </summary>
    public sealed class OctetString : ISnmpData
    {
        private readonly byte[] mRaw;

        public OctetString(string text)
        {
            mRaw = Encoding.UTF8.GetBytes(text);
        }

        internal OctetString(byte[] raw)
        {
            mRaw = raw;
        }

        public SnmpType TypeCode => SnmpType.OctetString;

        internal byte[] GetRaw()
        {
            return mRaw;
        }

        public override string ToString()
        {
            return Encoding.UTF8.GetString(mRaw);
        }
    }

    /// <summary>
    /// The NULL value, used as the data of Get variable bindings.
    /// </summary>
    public sealed class Null : ISnmpData
    {
        public SnmpType TypeCode => SnmpType.Null;

        public override string ToString()
        {
            return "Null";
        }
    }

    /// <summary>
    /// An OBJECT IDENTIFIER. ToString gives the dotted form with a leading dot, e.g. ".1.3.6.1".
    /// </summary>
    public sealed class ObjectIdentifier : ISnmpData
    {
        private readonly uint[] mArcs;

        public ObjectIdentifier(uint[] arcs)
        {
            mArcs = (uint[])arcs.Clone();
        }

        public SnmpType TypeCode => SnmpType.ObjectIdentifier;

        internal uint[] Arcs => mArcs;

        public override string ToString()
        {
            return string.Concat(mArcs.Select(a => "." + a));
        }
    }

    /// <summary>
    /// A variable binding: an object identifier and its value.
    /// </summary>
    public sealed class Variable
    {
        public Variable(ObjectIdentifier id)
            : this(id, new Null())
        {
        }

        public Variable(ObjectIdentifier id, ISnmpData data)
        {
            Id = id;
            Data = data;
        }

        public ObjectIdentifier Id { get; }

        public ISnmpData Data { get; }
    }

    /// <summary>
    /// Base error of this library; thrown as is for malformed messages.
    /// </summary>
    public class SharpSnmpException : Exception
    {
        public SharpSnmpException(string message)
            : base(message)
        {
        }

        public SharpSnmpException(string message, Exception inner)
            : base(message, inner)
        {
        }
    }

    /// <summary>
    /// A failed operation: timeout, socket error or an error status from the agent.
    /// </summary>
    public class SharpOperationException : SharpSnmpException
    {
        public SharpOperationException(string message, string details)
            : base(message)
        {
            Details = details;
        }

        public string Details { get; }
    }
}
