/*
 * Runs a save_dsp_args deployment to one IP address on a BackgroundWorker and reports progress
 * through events. The worker polls the deployment results, copying percent into Current, which
 * raises ProgressChanged on the worker thread. Polling stops when the results report done or
 * CancelAsync sets the cancel flag. Complete follows when the worker finishes. Total stays at 100
 * here, matching a percentage.
 */
namespace CobraMote.CobraNet
{
    using System;
    using System.ComponentModel;
    using System.Threading;

    using global::CobraNet.PACNFirm;

    using CobraMote.Infrastructure;

    public class Firmware : IProgressOperation
    {
        private readonly string mIPAddress;
        private int mCurrent;
        /// <summary>
        /// Written by CancelAsync and read by the polling loop, and never reset. A later Start on a
        /// cancelled instance still calls save_dsp_args but skips polling.
        /// </summary>
        private bool mIsCancelationPending;
        private int mTotal;

        public Firmware(string ipAddress)
        {
            mTotal = 100;
            mCurrent = 0;
            mIsCancelationPending = false;
            mIPAddress = ipAddress;
        }

        public event EventHandler ProgressChanged;
        public event EventHandler ProgressTotalChanged;
        public event EventHandler Complete;

        public int Total
        {
            get
            {
                return mTotal;
            }
            private set
            {
                mTotal = value;
                OnProgressTotalChanged(EventArgs.Empty);
            }
        }

        public int Current
        {
            get
            {
                return mCurrent;
            }
            private set
            {
                mCurrent = value;
                OnProgressChanged(EventArgs.Empty);
            }
        }

        public void Start()
        {
            var worker = new BackgroundWorker();
            worker.DoWork += WorkerDoWork;
            worker.RunWorkerCompleted += WorkerRunWorkerCompleted;
            worker.RunWorkerAsync();
        }

        public void CancelAsync()
        {
            mIsCancelationPending = true;
        }

        private void WorkerDoWork(object sender, DoWorkEventArgs e)
        {
            var deployer = new Deployer();
            var results = deployer.save_dsp_args(mIPAddress);
            var breakWaitHandle = new AutoResetEvent(false);

            // Cancelling ends only this polling loop; the deployer itself is not told about it.
            while (results.done == 0 && !mIsCancelationPending)
            {
                // Set on every pass, even when the percent has not moved, so handlers may see
                // repeated equal values.
                Current = (int)results.percent;
                // The event is never signalled, so this only waits about one millisecond between
                // polls.
                breakWaitHandle.WaitOne(1, false);
            }
            breakWaitHandle.Dispose();
        }

        /// <summary>
        /// Raised after normal completion, after a cancel, or after an exception in DoWork; the
        /// arguments passed on carry that exception as their Error.
        /// </summary>
        private void WorkerRunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            OnComplete(e);
        }

        protected virtual void OnProgressChanged(EventArgs e)
        {
            // Copying the delegate to a local first keeps a handler removed on another thread from
            // causing a null call between the check and the invoke.
            var handlerInstance = ProgressChanged;
            if (handlerInstance != null) handlerInstance(this, e);
        }

        protected virtual void OnProgressTotalChanged(EventArgs e)
        {
            var handlerInstance = ProgressTotalChanged;
            if (handlerInstance != null) handlerInstance(this, e);
        }

        protected virtual void OnComplete(EventArgs e)
        {
            var handlerInstance = Complete;
            if (handlerInstance != null) handlerInstance(this, e);
        }
    }
}
