/*
 * Carries one status message, fixed at construction, as a published event.
 */
namespace CobraMote.Events
{
    public class StatusTextEvent
    {
        public StatusTextEvent(string message)
        {
            StatusText = message;
        }

        public string StatusText { get; private set; }
    }
}
