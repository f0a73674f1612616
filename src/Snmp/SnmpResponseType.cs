/*
 * Tells whether an SNMP response carries an integer or a string value.
 */
namespace CobraMote.Snmp
{
    public enum SnmpResponseType
    {
        IntegerValue,
        StringValue
    }
}
