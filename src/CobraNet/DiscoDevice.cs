/*
 * Holds one discovered device's MAC address, IP address and age, each set once by the constructor
 * and read-only to callers.
 */
namespace CobraMote.CobraNet
{
    public class DiscoDevice
    {
        public DiscoDevice(string macAddress, string ipAddress, int age)
        {
            MacAddress = macAddress;
            IPAddress = ipAddress;
            Age = age;
        }

        public virtual int Age { get; private set; }
        public virtual string IPAddress { get; private set; }
        public virtual string MacAddress { get; private set; }
    }
}
