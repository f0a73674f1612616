namespace CobraMote.Model
{
    /// <summary>
    /// The signed-in role: User is the kiosk role.
    /// </summary>
    public enum UserMode
    {
        Default,
        User,
        Installer,
        Manufacturer
    }
}
