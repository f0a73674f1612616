/*
 * Checks sign-in against stored role passwords and the range check of the discovery options. The
 * installer password is stored encrypted in the global settings. The login view model raises
 * RequestHide only when the entered password matches the selected role's password. A role with no
 * password lets any input through. The discovery options keep a valid IP range, and an invalid
 * range is replaced by the first adapter's default range.
 */
using CobraMote.CobraNet;
using CobraMote.Infrastructure;
using CobraMote.Model;
using CobraMote.ViewModels;
using global::CobraNet.PACNDisco;
using Xunit;

namespace CobraMote.Tests
{
    public class SignInTests
    {
        [Fact]
        public void SignInHidesTheLoginOnlyForTheRolesPassword()
        {
            TestBed.BuildContainer();
            var settings = IoC.Resolve<AbstractGlobalSettings>();
            // The setting holds the encrypted form, so sign-in must compare against the decrypted
            // password.
            settings.InstallerPassword = new PasswordEncryption().EncryptPassword("install3r");
            settings.KioskPassword = string.Empty;
            var login = new LoginViewModel();
            var hidden = 0;
            login.RequestHide += (sender, e) => hidden++;

            login.UserMode = UserMode.Installer;
            // Differs only in the case of the first letter and is refused, so the comparison is
            // case-sensitive.
            login.Password = "Install3r";
            login.SignIn();
            Assert.Equal(0, hidden);

            login.Password = "install3r";
            login.SignIn();
            Assert.Equal(1, hidden);

            // A role whose password is unset lets any input through.
            login.UserMode = UserMode.User;
            login.Password = "anything";
            login.SignIn();
            Assert.Equal(2, hidden);
        }

        [Fact]
        public void DiscoveryKeepsAValidRangeAndFallsBackToTheAdaptersForAnInvalidOne()
        {
            var valid = new DiscoveryOptions { ManageIPAddresses = true, IPAddressFrom = "127.0.0.50", IPAddressTo = "127.0.0.60" };
            new DiscoveryService(valid);
            Assert.Equal("127.0.0.50", valid.IPAddressFrom);
            Assert.Equal("127.0.0.60", valid.IPAddressTo);

            // "127.0.0" has only three parts and 300 is out of range for an octet, so both ends of
            // this range are invalid.
            var invalid = new DiscoveryOptions { ManageIPAddresses = true, IPAddressFrom = "127.0.0", IPAddressTo = "127.0.0.300" };
            new DiscoveryService(invalid);
            var manager = new Manager();
            var adapter = manager.adapter_get(manager.adapters.at(0));
            // The start falls back to the adapter's ip_start_default, while the end falls back to
            // ip_end.
            Assert.Equal(adapter.ip_start_default, invalid.IPAddressFrom);
            Assert.Equal(adapter.ip_end, invalid.IPAddressTo);
        }
    }
}
