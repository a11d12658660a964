/*
 * Turns REPS loader callbacks into state that a MainWindow can use. Progress fractions move the
 * window's progress bar, and error messages mark the load as failed and keep the message text.
 */
using EXO;
using EXOREPSLoader;

namespace ReadSaveSettingsVPac
{
    internal class LoadHelper : IREPSProgressCallback, IREPSErrorCallback
    {
        private MainWindow parent;

        private bool LoadError;

        public bool Silent { get; set; }

        public string LastErrMsg { get; set; }

        public LoadHelper(MainWindow parent)
        {
            this.parent = parent;
            Silent = true;
            LastErrMsg = "";
        }

        void IREPSProgressCallback.REPSProgress(double ZeroToOne)
        {
            EXOlib.SyncThread();
            // The loader reports a fraction from 0 to 1, and the bar runs from 0 to 100, so 0.25
            // shows as 25.
            parent.pbar.Value = ZeroToOne * 100.0;
        }

        void IREPSErrorCallback.REPSErrorMessage(string msg)
        {
            EXOlib.SyncThread();
            LoadError = true;
            LastErrMsg = msg;
        }

        /// <summary>
        /// Returns true only if no error callback has reached this instance.
        /// </summary>
        public bool GetLoadResult()
        {
            return !LoadError;
        }
    }
}
