using System;

namespace CobraMote.CobraNet
{
    /// <summary>
    /// A long operation that reports Current out of Total and raises Complete when it ends.
    /// </summary>
    public interface IProgressOperation
    {
        event EventHandler ProgressChanged;

        event EventHandler ProgressTotalChanged;

        event EventHandler Complete;

        int Total { get; }

        int Current { get; }

        void Start();

        void CancelAsync();
    }
}
