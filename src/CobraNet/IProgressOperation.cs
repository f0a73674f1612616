using System;

namespace CobraMote.CobraNet
{
    /// <summary>
    /// A long operation that reports Current out of Total and raises Complete when it ends; when it
    /// failed, Complete's arguments are an AsyncCompletedEventArgs whose Error tells why.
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
