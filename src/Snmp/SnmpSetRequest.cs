namespace CobraMote.Snmp
{
    /// <summary>
    /// One value to set on a device, at the given dotted OID.
    /// </summary>
    public class SnmpSetRequest<T>
    {
        public SnmpSetRequest(string oid, T value)
        {
            Oid = oid;
            Value = value;
        }

        public string Oid { get; private set; }

        public T Value { get; private set; }
    }
}
