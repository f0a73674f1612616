/*
 * Declares the application-wide settings as abstract properties plus a single Save step, so
 * callers can read and change adapter, IP range, password and email values without depending on
 * where they are stored.
 */
namespace CobraMote.Model
{
    public abstract class AbstractGlobalSettings
    {
        public abstract int AdapterIndex { get; set; }

        public abstract int Degrees { get; set; }
        
        public abstract bool ManageIPAddress { get; set; }
        
        public abstract string IPAddressFrom { get; set; }
        
        public abstract string IPAddressTo { get; set; }
        
        public abstract int CobraMoteVersion { get; set; }
        
        public abstract string InstallerPassword { get; set; }
        
        public abstract string ManufacturerPassword { get; set; }

        public abstract string KioskPassword { get; set; }

        public abstract bool EmailRequiresAuthorization { get; set; }
        
        public abstract string EmailHost { get; set; }
        
        public abstract string EmailPassword { get; set; }
        
        public abstract int EmailPort { get; set; }
        
        public abstract string EmailSubject { get; set; }
        
        public abstract string EmailFrom { get; set; }
        
        public abstract string EmailUsername { get; set; }
        
        /// <summary>
        /// Setting a property does not keep a value; implementations persist changes only when Save
        /// is called.
        /// </summary>
        public abstract void Save();
    }
}
