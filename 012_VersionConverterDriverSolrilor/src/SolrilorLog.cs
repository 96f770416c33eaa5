/*
 * Sends export messages to the context's event log and turns progress into whole percentages.
 * Repeated and out-of-range values are dropped. UpdateProgress advances a step counter against
 * StepCount, and StepCount must be set before stepping.
 */
namespace VersionConverter.Driver.Solrilor
{
    using System;
    using VersionConverter.Common;

    public class SolrilorLog
    {
        IExportContext fExportContext;
        int fPercent;

        private int Counter;
        /// <summary>
        /// Total number of steps for UpdateProgress. While it stays 0, UpdateProgress neither
        /// counts nor reports.
        /// </summary>
        public int StepCount;

        public SolrilorLog(IExportContext aExportContext)
        {
            this.fExportContext = aExportContext;
            // Starting at -1 makes sure the first value in range, including 0, is reported.
            this.fPercent = -1;
            this.Counter = 0;
            this.StepCount = 0;
        }

        public void LogMsg(string aText)
        {
            this.fExportContext.LogEvent(aText);
        }

        public void LogProgress(int aProgress)
        {
            // A value is sent only when it changes and lies in 0–100, so calling this repeatedly
            // with the same percent reports it once.
            if ((this.fPercent != aProgress) && (aProgress >= 0) && (aProgress <= 100))
            {
                this.fPercent = aProgress;
                this.fExportContext.ReportProgress(this.fPercent);
            }
        }

        public void UpdateProgress()
        {
            // Counter is increased only inside this check, so steps taken while StepCount is 0 are
            // not counted later.
            if (this.StepCount > 0)
            {
                // The division is done in doubles and rounded, so 100 × 2 / 3 gives 67. If the
                // counter goes past StepCount, values above 100 are ignored by LogProgress.
                this.LogProgress((int)Math.Round((double)(100 * ++this.Counter) / this.StepCount));
            }
        }
    }
}
