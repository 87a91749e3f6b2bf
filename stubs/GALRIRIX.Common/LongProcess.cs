// Stand-in for the maker's common library GALRIRIX.Common: LongProcess, a task whose Do reports
// progress (a max, a current value and a message) and asks at each step whether to stop.
// GALRIRIX.Forms.FormProgress runs it and shows the reports.
namespace GALRIRIX.Common
{
    internal enum ProgressKind { Start, Step, Error, Finish }

    internal delegate void ProgressReport(ProgressKind kind, long max, long current, IMessageBuilder message);

    public abstract class LongProcess
    {
        /// <summary>
        /// Raised on the thread that runs Do.
        /// </summary>
        internal event ProgressReport Report;

        private volatile bool stop_requested;

        /// <summary>
        /// Asks the running task to stop; the next ProcessProgress_DoStop answers true.
        /// </summary>
        internal void RequestStop()
        {
            stop_requested = true;
        }

        public abstract void Do();

        protected void ProcessProgress_Start(long max, IMessageBuilder message)
        {
            Raise(ProgressKind.Start, max, 0, message);
        }

        /// <summary>
        /// Reports a step; true when a stop was asked for, and the task should end.
        /// </summary>
        protected bool ProcessProgress_DoStop(long max, long current, IMessageBuilder message)
        {
            Raise(ProgressKind.Step, max, current, message);
            return stop_requested;
        }

        protected void ProcessProgress_Error(long max, long current, IMessageBuilder message)
        {
            Raise(ProgressKind.Error, max, current, message);
        }

        protected void ProcessProgress_Finish(long max, long current, IMessageBuilder message)
        {
            Raise(ProgressKind.Finish, max, current, message);
        }

        private void Raise(ProgressKind kind, long max, long current, IMessageBuilder message)
        {
            ProgressReport report = Report;
            if (report != null)
                report(kind, max, current, message);
        }
    }
}
