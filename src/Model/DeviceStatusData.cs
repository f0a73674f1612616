/*
 * Immutable snapshot of one device's status, measurements, mux mode, model and notification type,
 * exposed through virtual read-only properties.
 */
using CobraMote.CobraMoteDevice;

namespace CobraMote.Model
{
    public class DeviceStatusData
    {
        /// <summary>
        /// Stores each argument as given, without validation or conversion. Every property is set
        /// only here because the setters are private.
        /// </summary>
        public DeviceStatusData(string ipAddress, bool clip, double temperature, double channel1Impedance,
            double channel2Impedance, double channel3Impedance, MuxMode currentMuxMode, DeviceModel deviceModel, NotificationType notificationType)
        {
            IPAddress = ipAddress;
            Clip = clip;
            Temperature = temperature;
            Channel1Impedance = channel1Impedance;
            Channel2Impedance = channel2Impedance;
            Channel3Impedance = channel3Impedance;
            CurrentMuxMode = currentMuxMode;
            DeviceModel = deviceModel;
            Notification = notificationType;
        }

        public virtual string IPAddress { get; private set; }
        public virtual bool Clip { get; private set; }
        public virtual double Temperature { get; private set; }
        public virtual double Channel1Impedance { get; private set; }
        public virtual double Channel2Impedance { get; private set; }
        public virtual double Channel3Impedance { get; private set; }

        public virtual MuxMode CurrentMuxMode { get; private set; }
        public virtual DeviceModel DeviceModel { get; private set; }
        public virtual NotificationType Notification { get; private set; }
    }
}
