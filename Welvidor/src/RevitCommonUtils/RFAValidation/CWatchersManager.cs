using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.CodeDom;
using System.IO;
namespace Welvidor.RevitCommonUtils.RFAValidation
{
    /// <summary>
    /// Manager class for watchers.
    /// See <see cref="CWatcher"/> for user instrctions.
    /// </summary>
    public class CWatchersManager : IDisposable
    {
        /// <summary>
        /// Created lazily by instance() without locking, so the first access from two threads at
        /// once could build two managers; callers are expected to use it from one thread.
        /// </summary>
        static private CWatchersManager m_instance = null;

        /// <summary>
        /// Every public watch operation checks this flag first and returns false while it is off,
        /// so nothing is timed or written until enableWatchers() is called.
        /// </summary>
        private bool m_watchersEnabled = false;
        private Dictionary<string, CWatcher> m_watchSet;


        /// <summary>
        /// Singleton instance accessor.
        /// </summary>
        static public CWatchersManager instance()
        {
            if (m_instance == null)
            {
                m_instance = new CWatchersManager();
            }
            return m_instance;
        }

        /// <summary>
        /// Enaples watch timing.
        /// Only enabled watchers can be used.
        /// </summary>
        public Boolean enableWatchers()
        {
            m_watchersEnabled = true;
            return true;
        }

        /// <summary>
        /// Disables watch timers.
        /// </summary>
        public Boolean disableWatchers()
        {
            m_watchersEnabled = false;
            return true;
        }



        /// <summary>
        /// Adds a new watch and starts timing when it is created.
        /// </summary>
        /// <param name="watchName">Name of watch to create</param>
        /// <param name="modelName">watch case name, such as family-type name</param>
        /// <param name="familyTypeName">watch case family name, such as family-type name</param>
        /// <param name="operationName">watch category string, such as creation of family data</param>
        /// <returns>True if operation was completed successfully, false otherwise.</returns>
        public Boolean addAndStartWatch(String watchName, String familyTypeName, String modelName, String operationName)
        {
            CWatcher watcher = null;
            watcher = null;
            Boolean retValue = false;


            // Fails when watching is disabled, when the name is null or empty, or when a watch of
            // that name already exists; an existing watch is never restarted here.
            if (m_watchersEnabled)
            {
                watcher = addWatch(watchName);
                if (watcher != null)
                {
                    watcher.startTimeLog(familyTypeName, modelName, operationName);
                    GC.KeepAlive(this);
                    return true;
                }
            }

            retValue = false;
            return retValue;
        }


        /// <summary>
        /// Increments the number of processed items for watch.
        /// </summary>
        /// <param name="watchName">Watch name to increment</param>
        /// <returns>True in operation was completed successfully, false otherwise.</returns>
        public Boolean incrementNumberOfProcessedItems(String watchName)
        {
            Int32 itemsCount = 0;
            CWatcher watcher;
            Boolean retValue = false;


            if (m_watchersEnabled && !String.IsNullOrEmpty(watchName))
            {
                if (m_watchSet.ContainsKey(watchName))
                {
                    watcher = m_watchSet[watchName];
                    if (watcher != null)
                    {
                        // The count is per watch name, so repeated calls for one name accumulate;
                        // for example three calls after start leave nItemsPerTimeSlot at 3.
                        itemsCount = watcher.nItemsPerTimeSlot;
                        watcher.nItemsPerTimeSlot = itemsCount + 1;
                        GC.KeepAlive(this);
                        return true;
                    }
                }
            }

            retValue = false;
            return retValue;
        }

        /// <summary>
        /// Increments the number of processed items for watch, and stops the watch.
        /// </summary>
        /// <param name="watchName">Watch name to manipulate.</param>
        /// <returns>True in operation was completed successfully, false otherwise.</returns>
        public Boolean incrementNumberOfProcessedItemsAndStopWatch(String watchName)
        {
            CWatcher watcher = null;
            Boolean retValue = false;


            if (m_watchersEnabled && !String.IsNullOrEmpty(watchName))
            {
                if (m_watchSet.ContainsKey(watchName))
                {
                    watcher = m_watchSet[watchName];
                    if (watcher != null)
                    {
                        // This adds one to any count built up by incrementNumberOfProcessedItems
                        // before the log ends.
                        watcher.nItemsPerTimeSlot = watcher.nItemsPerTimeSlot + 1;
                        watcher.endTimeLog();
                        GC.KeepAlive(this);
                        return true;
                    }
                }
            }

            retValue = false;
            return retValue;
        }


        /// <summary>
        /// Stops watch.
        /// </summary>
        /// <param name="watchName">Watch name to stop</param>
        /// <returns>True if operation was completed successfully, false otherwise</returns>
        public Boolean stopWatch(String watchName)
        {
            CWatcher watcher = null;
            Boolean retValue = false;


            if (m_watchersEnabled && !String.IsNullOrEmpty(watchName))
            {
                // Unknown names return false instead of throwing, so a misspelled watch name fails
                // silently apart from the return value.
                if (m_watchSet.ContainsKey(watchName))
                {
                    watcher = m_watchSet[watchName];
                    if (watcher != null)
                    {
                        watcher.endTimeLog();
                        GC.KeepAlive(this);
                        return true;
                    }
                }
            }

            retValue = false;
            return retValue;
        }

        /// <summary>
        /// Resets watch state.
        /// </summary>
        /// <param name="watchName">Watch name to reset</param>
        /// <returns>True if operation was completed successfully, false otherwise</returns>
        public Boolean resetWatch(String watchName)
        {
            CWatcher watcher = null;
            Boolean retValue = false;

            if (m_watchersEnabled && !String.IsNullOrEmpty(watchName))
            {
                if (m_watchSet.ContainsKey(watchName))
                {
                    watcher = m_watchSet[watchName];
                    if (watcher != null)
                    {
                        watcher.resetTimeLog();
                        GC.KeepAlive(this);
                        return true;
                    }
                }
            }

            retValue = false;
            return retValue;
        }

        /// <summary>
        /// Pause watch state.
        /// </summary>
        /// <param name="watchName">Watch name to pause</param>
        /// <returns>True if operation was completed successfully, false otherwise</returns>
        public Boolean pauseWatch(String watchName)
        {
            CWatcher watcher = null;
            Boolean retValue = false;

            if (m_watchersEnabled && !String.IsNullOrEmpty(watchName))
            {
                if (m_watchSet.ContainsKey(watchName))
                {
                    watcher = m_watchSet[watchName];
                    if (watcher != null)
                    {
                        watcher.pauseTimeLog();
                        GC.KeepAlive(this);
                        return true;
                    }
                }
            }

            retValue = false;
            return retValue;
        }

        /// <summary>
        /// Resume watch state.
        /// </summary>
        /// <param name="watchName">Watch name to resume.</param>
        /// <returns>True if operation was completed successfully, false otherwise</returns>
        public Boolean resumeWatch(String watchName)
        {
            CWatcher watcher = null;
            Boolean retValue = false;

            if (m_watchersEnabled && !String.IsNullOrEmpty(watchName))
            {
                if (m_watchSet.ContainsKey(watchName))
                {
                    watcher = m_watchSet[watchName];
                    if (watcher != null)
                    {
                        watcher.resumeTimeLog();
                        GC.KeepAlive(this);
                        return true;
                    }
                }
            }

            retValue = false;
            return retValue;
        }



        /// <summary>
        /// Resets watch state for all watchers.
        /// </summary>
        /// <returns>True if operation was completed successfully, false otherwise</returns>
        public Boolean resetWatchers()
        {
            Boolean retValue = false;

            if (m_watchersEnabled)
            {
                // reset() clears the whole set after resetting each watch, so names can be added
                // again afterwards.
                reset();
                retValue = true;
            }
            else
            {
                retValue = false;
            }
            return retValue;
        }


        #region File write

        /// <summary>
        /// Writes watch results to file.
        /// </summary>
        /// <param name="targetFolder">Folder to write results file to</param>
        /// <param name="resultMessage">Status message of operation - written successfully or error message</param>
        /// <returns>True if operation was completed successfully, false otherwise</returns>
        public Boolean writeWatchResults(String targetFolder, String productId, String QmodelId, ref String resultMessage, String fileNameSuffix)
        {
            List<CWatcher> watchers = null;
            StreamWriter writer = null;
            CWatcher watcher;
            Boolean successFlag = true;
            FileStream fStream;
            String fileName = null;
            String fName = null;
            Exception fileWriteException = null;
            String fStr1 = null;
            watcher = null;

            // When disabled, no file is created and resultMessage explains the skip.
            if (m_watchersEnabled)
            {
                resultMessage = "";
                // The values are copied to a list so they can be sorted for the report; the order
                // comes from CWatcher's comparison.
                watchers = new List<CWatcher>(m_watchSet.Values);
                watchers.Sort();
                // Used as the time part of the file name when no watch recorded
                // addFirstFamilyType.
                fStr1 = "000000";
                // stop all watches and complete their results string
                foreach (CWatcher w in watchers)
                {
                    watcher = w;
                    // Every watch is stopped before the report is written, so the file holds final
                    // elapsed times and all watches are stopped after the call.
                    watcher.stopTimeLog();
                    if (watcher.currentOperation == CWatcher.addFirstFamilyType)
                    {
                        TimeSpan timespan = watcher.elapsedTime;
                        // Hours, minutes and seconds of the first family type step, each two
                        // digits; for example 1 h 2 min 5 s gives "010205". If several watches
                        // match, the last one in sorted order wins; days are not included.
                        fStr1 = string.Format("{0:00}{1:00}{2:00}", timespan.Hours, timespan.Minutes, timespan.Seconds);
                    }
                }
                // productId is cleaned in place before it becomes part of the file name.
                StaticUtils.RemoveIllegalRfaCharacters(ref productId);
                // Example: time "010205", product "ABC", suffix "_x" gives
                // "RfaTime_010205_ABC_x.log".
                fName = "RfaTime_" + fStr1 + "_" + productId + fileNameSuffix + ".log";
                // A backslash separator is added, so targetFolder should not end with one.
                fileName = targetFolder + "\\" + fName;


                // first write results file
                fStream = null;
                writer = null;
                try
                {
                    // FileMode.Create overwrites an existing log of the same name.
                    fStream = new FileStream(fileName, FileMode.Create);
                    writer = new StreamWriter(fStream);

                    // The product data modeling section comes first and the developer section
                    // follows in the same file, so selected operations appear twice.
                    writePdmResults(watchers, ref writer);
                    writeDevResults(watchers, ref writer);
                }
                catch (Exception e)
                {
                    fileWriteException = e;
                    successFlag = false;
                    // Any failure while opening or writing ends up here; the exception is turned
                    // into the message and false, not rethrown.
                    resultMessage = "Writing to performance log file " + fName + "failed: " + fileWriteException.Message;
                }
                finally
                {
                    if (writer != null)
                    {
                        // Closing the writer also closes the underlying stream. If the
                        // StreamWriter constructor fails, the stream is left open because only the
                        // writer is closed.
                        writer.Close();
                    }
                }
            }
            else
            {
                successFlag = false;
                resultMessage = "Writing to performance log file is skipped due to performance watchers being disabled.";
            }

            GC.KeepAlive(this);
            return successFlag;
        }








        #endregion


        #region Private Utils

        private CWatchersManager()
        {
            m_watchersEnabled = false;
            m_watchSet = new Dictionary<String, CWatcher>();
        }

        /// <summary>
        /// Resets each watch and then drops every entry, leaving an empty set while the enabled
        /// flag stays as it is.
        /// </summary>
        private Boolean reset()
        {
            CWatcher watcher = null;
            watcher = null;

            List<CWatcher> watchers = null;
            watchers = new List<CWatcher>(m_watchSet.Values);
            foreach (CWatcher w in watchers)
            {
                watcher = w;
                watcher.resetTimeLog();
            }
            m_watchSet.Clear();

            GC.KeepAlive(this);
            return true;
        }


        private CWatcher addWatch(String name)
        {
            CWatcher retValue = null;

            // Null, empty or duplicate names return null, and callers treat that as failure.
            if (!String.IsNullOrEmpty(name) && !m_watchSet.ContainsKey(name))
            {  // key did not exist
                m_watchSet.Add(name, new CWatcher(name));
                retValue = m_watchSet[name];
                GC.KeepAlive(this);
            }
            else
            {  // key exists
                GC.KeepAlive(this);
                retValue = null;
            }

            return retValue;
        }

        /// <summary>
        /// Wrties watch results formatted for product data modeling regular timing needs.
        /// Only watches whose <see cref="CWatcher.currentOperation"/> is one of the listed operations are written to file;
        /// this is because the target audience is not necessary the coolest of RFA-freeks.
        /// </summary>
        /// <param name="watchers">List of watchers to report about</param>
        /// <param name="writer">File writer utility to use</param>
        /// <returns>True if operation was completed successfully, false otherwise</returns>
        private Boolean writePdmResults(List<CWatcher> watchers, ref StreamWriter writer)
        {
            CWatcher watcher;
            String resultString;
            List<String> operations;
            string[] enabledArr = null;
            operations = null;
            watcher = null;
            resultString = null;
            String[] operationNames;
            // Only these seven operations appear in the product data modeling section; a new
            // operation has to be added here, with the array size updated, to show there.
            operationNames = new String[7];
            operationNames[0] = CWatcher.createLinearArrays;
            operationNames[1] = CWatcher.createRadialArrays;
            operationNames[2] = CWatcher.createSolids;
            operationNames[3] = CWatcher.createSolid;
            operationNames[4] = CWatcher.addReferencePlanes;
            operationNames[5] = CWatcher.addParameters;
            operationNames[6] = CWatcher.createNestedFamilyInstances;
            enabledArr = operationNames;
            operations = new List<String>(enabledArr);

            writer.WriteLine("======================================================================");
            writer.WriteLine("RFA TIME REPORT FOR PRODUCT DATA MODELING");
            writer.WriteLine("======================================================================");
            writer.WriteLine("");

            // print operation lines
            foreach (CWatcher w in watchers)
            {
                watcher = w;
                if (operations.Contains(watcher.currentOperation))
                {
                    // print lines idented for easy file manipulation

                    foreach (String op_loopVariable in watcher.result)
                    {
                        resultString = op_loopVariable;
                        writer.WriteLine(resultString);
                    }
                }
            }

            GC.KeepAlive(this);
            return true;
        }

        /// <summary>
        /// Wrties watch results formatted for RFAManipulation component developers.
        /// All watches are printed out with details.
        /// This should be ran with debuggable RFA files only.
        /// </summary>
        /// <param name="watchers">List of watchers to report about</param>
        /// <param name="writer">File writer utility to use</param>
        /// <returns>True if operation was completed successfully, false otherwise</returns>
        private Boolean writeDevResults(List<CWatcher> watchers, ref StreamWriter writer)
        {
            CWatcher watcher = null;
            String resultString = null;
            watcher = null;
            resultString = null;

            writer.WriteLine("======================================================================");
            writer.WriteLine("RFA TIME REPORT FOR RFATOOL DEVELOPERS");
            writer.WriteLine("======================================================================");
            writer.WriteLine("");

            // print operation lines
            foreach (CWatcher w in watchers)
            {
                watcher = w;
                // print lines idented for easy file manipulation
                foreach (String op_loopVariable in watcher.result)
                {
                    resultString = op_loopVariable;
                    writer.WriteLine(resultString);
                }
            }

            GC.KeepAlive(this);
            return true;
        }

        #endregion




        #region IDisposable Members

        /// <summary>
        /// Dispose only clears the watches and disables watching; the singleton reference is kept,
        /// so instance() returns this same object afterwards, empty and disabled.
        /// </summary>
        protected virtual void Dispose(Boolean disposing)
        {
            if (disposing)
            {
                clearWatchers();
            }
        }

        /// <summary>
        /// Dispose method as required by <see cref="IDisposable"/>.
        /// </summary>
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
            GC.KeepAlive(this);
        }

        #endregion IDisposable Members

        private void clearWatchers()
        {
            m_watchSet.Clear();
            m_watchersEnabled = false;
        }
    }
}
