/*
 * Checks e-mail alerting against a tiny SMTP listener on a loopback port, which counts connections
 * and turns each client away. The constructor runs before each test. It deletes the stored
 * recipient file, builds the container, points the e-mail settings at the listener's port, adds
 * one recipient and sets the clip and temperature alert rules. The tests feed DeviceStatusData
 * samples to a NotificationServiceModel. After a fixed sleep they read how many mail connections
 * arrived, so the counts depend on timing. Other tests check that the e-mail and alert view models
 * store their settings. Dispose stops the listener, which ends the accept loop.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using CobraMote.CobraMoteDevice;
using CobraMote.Email;
using CobraMote.Infrastructure;
using CobraMote.Model;
using CobraMote.Notification;
using CobraMote.ViewModels;
using Xunit;

namespace CobraMote.Tests
{
    public class EmailAlertTests : IDisposable
    {
        /// <summary>
        /// Port 0 lets the operating system pick a free port; the real port is known only after
        /// Start.
        /// </summary>
        private readonly TcpListener mSmtpServer = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Incremented on thread-pool callbacks with Interlocked and read by the test thread after
        /// a sleep.
        /// </summary>
        private int mConnections;

        public EmailAlertTests()
        {
            // Removes the recipients left by an earlier test, so each test starts from the single
            // recipient added below.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmailUsers.xml.sdf"));
            TestBed.BuildContainer();
            mSmtpServer.Start();
            // Must follow Start, because BeginAcceptTcpClient needs a listening socket.
            AcceptNext();

            var settings = IoC.Resolve<AbstractGlobalSettings>();
            settings.EmailHost = "127.0.0.1";
            // Read after Start, so this is the port actually chosen and not 0.
            settings.EmailPort = ((IPEndPoint)mSmtpServer.LocalEndpoint).Port;
            settings.EmailFrom = "amps@example.org";
            settings.EmailSubject = "Amplifier alert";
            settings.EmailRequiresAuthorization = false;
            IoC.Resolve<IEmailUserRepository>().AddEmailUser(new EmailUser { UserName = "Installer", EmailAddress = "installer@example.org" });

            var alerts = IoC.Resolve<INotificationConfiguration>();
            alerts.ShouldNotifyClip = true;
            alerts.ClipThreshold = 1;
            alerts.ClipMinutes = 0;
            alerts.ShouldNotifyTemperature = true;
            alerts.TemperatureThreshold = 80;
            alerts.TemperatureMinutes = 0;
            alerts.TemperatureScaling = 0;
        }

        public void Dispose()
        {
            mSmtpServer.Stop();
        }

        /// <summary>
        /// Counts each connection of the mail client, greets it and closes it; the test needs only
        /// the connection.
        /// </summary>
        private void AcceptNext()
        {
            mSmtpServer.BeginAcceptTcpClient(result =>
            {
                try
                {
                    using (var client = mSmtpServer.EndAcceptTcpClient(result))
                    {
                        // The count rises as soon as the connection is accepted, before anything
                        // is written.
                        Interlocked.Increment(ref mConnections);
                        // 421 is SMTP's reply for a service that is closing the channel, so the
                        // client gives up after connecting.
                        var greeting = System.Text.Encoding.ASCII.GetBytes("421 closing\r\n");
                        client.GetStream().Write(greeting, 0, greeting.Length);
                    }

                    // Accepts the next connection, so every later alert is counted too.
                    AcceptNext();
                }
                catch (ObjectDisposedException)
                {
                }
            }, null);
        }

        private static DeviceStatusData Sample(NotificationType type, bool clip = false, double temperature = -40, MuxMode mux = MuxMode.Temperature)
        {
            // Every sample comes from the same address and model, so all samples count as one
            // amplifier. Clip, temperature, mux mode and type vary per call.
            return new DeviceStatusData("127.0.0.41", clip, temperature, -10, -10, -10, mux, DeviceModel.SP3, type);
        }

        private int ConnectionsAfter(int milliseconds)
        {
            // The mail is sent asynchronously, so the test waits a fixed time before reading the
            // count.
            Thread.Sleep(milliseconds);
            return mConnections;
        }

        [Fact]
        public void AClipPastTheStartUpMailsTheSavedServerOnlyWhileAlertsAreOn()
        {
            var alerts = IoC.Resolve<INotificationConfiguration>();
            var notifications = new NotificationServiceModel();
            alerts.ShouldNotifyUsers = false;
            // A recipient typed wrongly, listed first, is skipped; the others still get the alert.
            File.Delete(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "EmailUsers.xml.sdf"));
            // A fresh repository over the freshly deleted file holds only the two recipients added
            // here.
            var recipients = new EmailUserRepository();
            recipients.AddEmailUser(new EmailUser { UserName = "Typo", EmailAddress = "front desk" });
            recipients.AddEmailUser(new EmailUser { UserName = "Installer", EmailAddress = "installer@example.org" });
            // A hundred quiet samples come before the clip, as the start-up the test name refers
            // to.
            for (var i = 0; i < 100; i++)
            {
                notifications.Process(Sample(NotificationType.Clip));
            }

            notifications.Process(Sample(NotificationType.Clip, clip: true));
            // With user notification off, a clip sample opens no mail connection at all.
            Assert.Equal(0, ConnectionsAfter(1000));

            // Switched on in the alert settings, it applies at once to the amplifier already seen.
            alerts.ShouldNotifyUsers = true;
            notifications.Process(Sample(NotificationType.Clip));
            notifications.Process(Sample(NotificationType.Clip, clip: true));
            // One connection for this clip: the badly typed address opens none, and the mail still
            // goes out.
            Assert.Equal(1, ConnectionsAfter(1000));
        }

        [Fact]
        public void ATemperatureOverTheThresholdMailsOncePerCrossing()
        {
            IoC.Resolve<INotificationConfiguration>().ShouldNotifyUsers = true;
            var notifications = new NotificationServiceModel();
            for (var i = 0; i < 100; i++)
            {
                notifications.Process(Sample(NotificationType.Multiplexer));
            }

            // 10^(0/20) * 100 = 100 degrees, over the threshold of 80.
            notifications.Process(Sample(NotificationType.Multiplexer, temperature: 0));
            // Still over the threshold, so no second mail is sent.
            notifications.Process(Sample(NotificationType.Multiplexer, temperature: 0));
            Assert.Equal(1, ConnectionsAfter(1000));

            // 10^(-20/20) * 100 = 10 degrees, under 80, so the next sample over the threshold
            // counts as a new crossing.
            notifications.Process(Sample(NotificationType.Multiplexer, temperature: -20));
            notifications.Process(Sample(NotificationType.Multiplexer, temperature: 0));
            Assert.Equal(2, ConnectionsAfter(1000));
        }

        [Fact]
        public void EmailSettingsStoreThePasswordEncryptedAndKeepEachRecipientOnce()
        {
            var settings = IoC.Resolve<AbstractGlobalSettings>();
            var email = new EmailViewModel();
            email.Password = "smtp-secret";
            // UpdateSettings writes the password into the global settings, which are expected to
            // hold it encrypted.
            email.UpdateSettings();

            Assert.NotEqual("smtp-secret", settings.EmailPassword);
            // A new GlobalSettings reads the stored value back, which shows that the encrypted
            // password was persisted and decrypts to the original.
            Assert.Equal("smtp-secret", new PasswordEncryption().DecryptPassword(new GlobalSettings().EmailPassword));
            Assert.Equal("smtp-secret", email.Password);

            Assert.True(email.SaveEmailUser(new EmailUser { UserName = "Front of house", EmailAddress = "foh@example.org" }));
            // The second save is refused because the address is the same, even though the name
            // differs.
            Assert.False(email.SaveEmailUser(new EmailUser { UserName = "FOH again", EmailAddress = "foh@example.org" }));

            var stored = new EmailUserRepository().GetEmailUserList().Select(user => user.EmailAddress).ToList();
            Assert.Equal(1, stored.Count(address => address == "foh@example.org"));
            // The recipient added in the constructor is still kept alongside the new one.
            Assert.Contains("installer@example.org", stored);
        }

        [Fact]
        public void AlertSettingsAreSavedOnUpdateAndClose()
        {
            var alerts = new NotificationViewModel();
            var closed = false;
            alerts.RequestClose += (sender, e) => closed = true;
            alerts.ShouldNotifyImpedance = false;
            alerts.ImpedanceThreshold = 7;
            alerts.TemperatureThreshold = 72.5;

            alerts.UpdateAndClose();

            // A new NotificationConfiguration reads the values that UpdateAndClose stored.
            var saved = new NotificationConfiguration();
            Assert.True(closed);
            Assert.False(saved.ShouldNotifyImpedance);
            Assert.Equal(7, saved.ImpedanceThreshold);
            Assert.Equal(72.5, saved.TemperatureThreshold);
        }
    }
}
