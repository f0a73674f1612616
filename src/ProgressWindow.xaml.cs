using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Threading;
using CobraMote.CobraNet;

namespace CobraMote
{
    /// <summary>
    /// Runs a long operation and shows its progress as Current of Total; the window closes itself
    /// when the operation raises Complete. The operation raises its events on a worker thread, so
    /// every update is passed to this window's dispatcher.
    /// </summary>
    public partial class ProgressWindow
    {
        #region Private Members

        private readonly IProgressOperation mOperation;
        private bool mIsStarted;

        #endregion

        #region Constructor

        public ProgressWindow(IProgressOperation operation)
        {
            InitializeComponent();

            mOperation = operation;
            mOperation.ProgressChanged += OnProgressChanged;
            mOperation.ProgressTotalChanged += OnProgressChanged;
            mOperation.Complete += OnComplete;

            ShowProgress();
        }

        #endregion

        #region Private Methods

        private void OnContentRendered(object sender, EventArgs e)
        {
            // ContentRendered can come again after a redraw; the operation starts once.
            if (mIsStarted)
                return;

            mIsStarted = true;
            mOperation.Start();
        }

        private void OnProgressChanged(object sender, EventArgs e)
        {
            // Progress can be reported very often; at Background priority the updates never hold
            // up input or drawing, and each one reads the latest values.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, (Action)ShowProgress);
        }

        private void OnComplete(object sender, EventArgs e)
        {
            var failure = e as AsyncCompletedEventArgs;
            Dispatcher.BeginInvoke((Action)(() =>
            {
                ShowProgress();
                if (failure != null && failure.Error != null)
                    MessageBox.Show(failure.Error.Message);
                Close();
            }));
        }

        private void ShowProgress()
        {
            var total = mOperation.Total;
            var current = Math.Min(mOperation.Current, total);

            Progress.Maximum = total;
            Progress.Value = current;
            ProgressText.Text = string.Format("{0} of {1}", current, total);
        }

        private void OnCancelClick(object sender, RoutedEventArgs e)
        {
            // The operation still raises Complete, which closes the window.
            CancelButton.IsEnabled = false;
            mOperation.CancelAsync();
        }

        #endregion
    }
}
