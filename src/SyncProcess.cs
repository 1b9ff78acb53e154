using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Diagnostics;

using MelvaVik.Properties;

namespace MelvaVik
{
    /// <summary>
    /// Owns the background threads, at most one per Process value, kept in runningProcesses.
    /// </summary>
    public class SyncProcess
    {

        public delegate void ChangingExportKMLHandler(object sender, CustomEventArgs ca);

        public enum Process 
        {
             ExportKML
        }

        private Dictionary <Process, Thread> runningProcesses = null;
        // The export thread that keeps looping; any other export thread ends at its next check.
        private Thread keepProcessExportKml = null;
        private int timeoutExport = 1000;

        /// <summary>
        /// Takes seconds and stores milliseconds; the loop reads it before every sleep, so a change
        /// applies from the next wait.
        /// </summary>
        public int TimeoutExport
        {
            set { timeoutExport = (value*1000); }
        }

        public event ChangingExportKMLHandler ChangeExportKml;

        public SyncProcess() 
        {
            runningProcesses = new Dictionary < Process, Thread>();
        }
        
        public bool start(Process process, int timeout)
        {
            bool ret = false;
            
            // A process already in the dictionary is not started again, so repeated Start clicks
            // never create a second thread.
            if (!runningProcesses.ContainsKey (process))
            {
                switch (process) 
                {
                    case Process.ExportKML:
                        // Seconds to milliseconds, for example 20 becomes 20000 for Thread.Sleep.
                        timeoutExport = timeout *1000;
                        Thread exportKml = new Thread(ExportKML);
                        keepProcessExportKml = exportKml ;
                        exportKml.Start();
                        runningProcesses.Add(Process.ExportKML, exportKml);
                        
                        ret = true;
                        break;
                }
                
            }
            
            return ret;
        }

        public bool stop(Process process)
        {
            bool ret = false;

            if (runningProcesses.ContainsKey(process))
            {
                switch (process)
                {
                    case Process.ExportKML:
                        // Clearing the flag lets the loop exit after its current run and sleep;
                        // Join gives it up to 5 seconds.
                        keepProcessExportKml = null ;
                        runningProcesses[Process.ExportKML].Join(5000);
                        ret = true;
                        // The entry is removed even if Join timed out, so a later start can create
                        // a new thread while the old one is still finishing; the old one then ends,
                        // as the flag names only the new one.
                        runningProcesses.Remove(Process.ExportKML);
                        break;
                }

            }

            return ret;
        }

        #region ProcessExportKml

        /// <summary>
        /// Loop body for the export thread: one export, one status event, then a sleep, repeated
        /// while the flag names this thread.
        /// </summary>
        private void ExportKML()
        {
            string errorMessage;
            ExportKML exportkml = new ExportKML();
            
            while (keepProcessExportKml == Thread.CurrentThread)
            {
                exportkml.run(Settings.Default.SOURCE_FILE, out errorMessage);

                // A non-empty error message is shown instead of the time stamp; otherwise the
                // current time reports a successful run.
                if ((errorMessage != null) && (errorMessage.Length > 0))
                    ChangeExportKml(this, new CustomEventArgs(errorMessage));
                else
                    ChangeExportKml(this, new CustomEventArgs(DateTime.Now.ToString()));

                Thread.Sleep(timeoutExport);

            }
        }

        #endregion
        
        public void stopAll() 
        {
            // Aborts the threads and then waits with no time limit; any exception from either step
            // is ignored.
            foreach (KeyValuePair<Process, Thread> process in runningProcesses)
            {
                try
                {
                    process.Value.Abort();
                    process.Value.Join();
                }
                catch (Exception)
                {
                    
                }
            }

        }

    }
}
