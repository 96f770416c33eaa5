namespace VersionConverter.Common
{
    /// <summary>
    /// Provides a mechanism for receiving feedback on a progress wheel.
    /// </summary>
    public interface IProgressObserver
    {
        /// <summary>
        /// Current progress value.
        /// </summary>
        double ProgressValue { get; }
        /// <summary>
        /// Sends a message to the observer with a change of progress value and message text.
        /// </summary>
        void NotifyProgress(double progressValue, string message);

        /// <summary>
        /// Sends a message to the observer with a change of message text.
        /// </summary>
        void NotifyProgress(string message);

        /// <summary>
        /// Sends a message to the observer with a change of progress value.
        /// </summary>
        void NotifyProgress(double progressValue);

        /// <summary>
        /// Completes the progress.
        /// </summary>
        void FinallyNotify();
    }
}
