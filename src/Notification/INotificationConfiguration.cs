namespace CobraMote.Notification
{
    /// <summary>
    /// The alert settings: which alerts are on, their thresholds and the minutes between mails.
    /// </summary>
    public interface INotificationConfiguration
    {
        bool ShouldNotifyUsers { get; set; }

        bool ShouldNotifyClip { get; set; }

        int ClipThreshold { get; set; }

        int ClipMinutes { get; set; }

        bool ShouldNotifyTemperature { get; set; }

        double TemperatureThreshold { get; set; }

        int TemperatureMinutes { get; set; }

        double TemperatureScaling { get; set; }

        bool ShouldNotifyImpedance { get; set; }

        int ImpedanceThreshold { get; set; }

        int ImpedanceMinutes { get; set; }

        void UpdateSettings();
    }
}
