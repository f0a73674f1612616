/*
 * Plain record of a device's name and location plus receiver and transmitter bundle and active
 * values, with no behaviour.
 */
namespace CobraMote.CobraNetControls
{
    public class GlobalInfo
    {
        public string Location;
        public string Name;
        public int ReceiverActive;
        public int ReceiverBundle;
        public int TransmitterActive;
        public int TransmitterBundle;
    }
}
