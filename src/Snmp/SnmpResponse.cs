/*
 * Holds one SNMP reply: the OID and response type, both fixed at construction, plus settable
 * string and integer value slots.
 */
namespace CobraMote.Snmp
{
    public class SnmpResponse
    {
        public SnmpResponse(string oid, SnmpResponseType reponseType)
        {
            OID = oid;
            ResponseType = reponseType;
        }

        public string OID { get; private set; }

        public string StringValue { get; set; }

        public int IntegerValue { get; set; }

        public SnmpResponseType ResponseType { get; private set; }
    }
}
