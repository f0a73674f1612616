using System;

namespace CobraMote.Infrastructure
{
    /// <summary>
    /// An object that publishes or receives events through the EventPublisher; its handlers are
    /// removed when it raises Disposed.
    /// </summary>
    public interface IPresenter
    {
        event Action Disposed;
    }
}
