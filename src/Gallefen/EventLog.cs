/*
 * Reports application lifecycle events, information, warnings and exceptions to a remote error
 * service through a WCF client, and tags each call with m_AppId and m_SourceId. Every public
 * method calls the shared client. If that call throws, the method builds a fresh client from the
 * same endpoint configuration name, stores it and retries once. A second failure goes to
 * UnexpectedError, which writes it to a local Windows event log. Information, warning and
 * exception reports are sent only when the DebugMode app setting reads true, while the four
 * lifecycle messages are always attempted.
 */
using System;
using System.Diagnostics;
using System.ServiceModel;
using System.Text;
using System.Management;
using System.Configuration;

namespace Gallefen
{
    internal class EventManager : IDisposable
    {
        #region Property

        /// <summary>
        /// Reads the key on every access. A missing key gives false, because Convert.ToBoolean
        /// returns false for a null string. Text other than true or false (trimmed, any case)
        /// throws FormatException, which is caught here and also yields false.
        /// </summary>
        public bool DebugMode
        {
            get
            {
                bool retVal = false;
                try
                {

                    retVal = Convert.ToBoolean(ConfigurationManager.AppSettings["DebugMode"]);
                }
                catch (Exception)
                {
                    retVal = false;

                }
                return retVal;
            }

        }


        /// <summary>
        /// Creates the object on first access and returns the same one afterwards. If the
        /// constructor fails, it clears m_Instance before the getter's assignment runs, so the
        /// getter still stores and returns that object, whose client field stays null.
        /// </summary>
        public static EventManager Instance
        {
            get
            {
                if (m_Instance == null)
                    m_Instance = new EventManager();
                return m_Instance;
            }
        }

        #endregion

        #region private field

        private static EventManager m_Instance = null;

        /// <summary>
        /// Each retry path replaces this client, so later calls use whichever client was built
        /// last.
        /// </summary>
        private GallefenUpdate.ErrorService.ErrorManagerServiceClient m_WCFErrorManager = null;
        /// <summary>
        /// Passed unchanged with every service call together with m_SourceId; nothing in this class
        /// changes either value.
        /// </summary>
        private int m_AppId = 6;
        private int m_SourceId = 0;

        #endregion

        #region Constructor

        /// <summary>
        /// If creating the client throws, the error is logged locally and m_WCFErrorManager stays
        /// null. Each public method then fails its first call with a NullReferenceException and
        /// rebuilds the client in its retry path.
        /// </summary>
        public EventManager()
        {
            try
            {
                m_WCFErrorManager = new GallefenUpdate.ErrorService.ErrorManagerServiceClient("BasicHttpBinding_IErrorManagerService");
            }
            catch (Exception ex)
            {
                UnexpectedError(ex);
                if (m_Instance != null)
                    m_Instance.Dispose();
                m_Instance = null;
            }
        }
        #endregion

        #region Public method

        /// <summary>
        /// Each lifecycle method makes one call on the current client. On any exception it stores a
        /// new client from the named endpoint configuration and tries once more. Nothing is thrown
        /// to the caller.
        /// </summary>
        public void StartingMessage(string applicationName)
        {
            //Entre en service d'un module ou d'une appli
            try
            {
                m_WCFErrorManager.StartingMessage(applicationName, m_AppId, m_SourceId);
            }
            catch (Exception)
            {
                try
                {
                    m_WCFErrorManager = new GallefenUpdate.ErrorService.ErrorManagerServiceClient("BasicHttpBinding_IErrorManagerService");
                    m_WCFErrorManager.StartingMessage(applicationName, m_AppId, m_SourceId);
                }
                catch (Exception ex)
                {
                    UnexpectedError(ex);
                }
            }
        }

        public void StartedMessage(string applicationName)
        {
            //Service d'un module ou d'une appli, lancé
            try
            {
                m_WCFErrorManager.StartedMessage(applicationName, m_AppId, m_SourceId);
            }
            catch (Exception)
            {
                try
                {
                    m_WCFErrorManager = new GallefenUpdate.ErrorService.ErrorManagerServiceClient("BasicHttpBinding_IErrorManagerService");
                    m_WCFErrorManager.StartedMessage(applicationName, m_AppId, m_SourceId);
                }
                catch (Exception ex)
                {
                    UnexpectedError(ex);
                }
            }
        }

        public void StoppingMessage(string applicationName)
        {
            //Sortie de service d'un module ou d'une appli
            try
            {
                m_WCFErrorManager.StoppingMessage(applicationName, m_AppId, m_SourceId);
            }
            catch (Exception)
            {
                try
                {
                    m_WCFErrorManager = new GallefenUpdate.ErrorService.ErrorManagerServiceClient("BasicHttpBinding_IErrorManagerService");
                    m_WCFErrorManager.StoppingMessage(applicationName, m_AppId, m_SourceId);
                }
                catch (Exception ex)
                {
                    UnexpectedError(ex);
                }
            }
        }

        public void StoppedMessage(string applicationName)
        {
            //Service d'un module ou d'une appli, arrêté
            try
            {
                m_WCFErrorManager.StoppedMessage(applicationName, m_AppId, m_SourceId);
            }
            catch (Exception)
            {
                try
                {
                    m_WCFErrorManager = new GallefenUpdate.ErrorService.ErrorManagerServiceClient("BasicHttpBinding_IErrorManagerService");
                    m_WCFErrorManager.StoppedMessage(applicationName, m_AppId, m_SourceId);
                }
                catch (Exception ex)
                {
                    UnexpectedError(ex);
                }
            }
        }


        /// <summary>
        /// Does nothing, not even local logging, when DebugMode is false; otherwise it follows the
        /// same call, rebuild and single-retry pattern.
        /// </summary>
        public void SetInformation(string message)
        {
            //Information
            if (DebugMode)
            {
                try
                {
                    m_WCFErrorManager.SetInformation(message, m_AppId, m_SourceId);
                }
                catch (Exception)
                {
                    try
                    {
                        m_WCFErrorManager = new GallefenUpdate.ErrorService.ErrorManagerServiceClient("BasicHttpBinding_IErrorManagerService");
                        m_WCFErrorManager.SetInformation(message, m_AppId, m_SourceId);
                    }
                    catch (Exception ex)
                    {
                        UnexpectedError(ex);
                    }
                }
            }
        }
        /// <summary>
        /// The outer try with an empty catch stops anything that escapes the inner handlers from
        /// reaching the caller.
        /// </summary>
        public void SetExeption(Exception exception)
        {
            //Exeption
            try
            {
                if (DebugMode)
                {
                    try
                    {
                        // The first attempt builds the full report: machine and user, the
                        // exception type, message and stack trace, then process, drive and WMI
                        // memory data, and finally the inner-exception chain.
                        StringBuilder sb = new StringBuilder();
                        sb.AppendLine("Error from station VZFSE : " + System.Environment.MachineName + " and user : " + System.Environment.UserName);
                        sb.AppendLine("Exception type : " + exception.GetType().ToString());
                        sb.AppendLine("Message : " + exception.Message);
                        sb.AppendLine("StackTrace : " + exception.StackTrace);
                        // A failure while gathering system data is caught here so that the report
                        // is still sent. Lines already appended stay, and "ComputerInfo : no info"
                        // follows them; a WMI failure therefore still leaves the drive sizes in
                        // the text.
                        try
                        {
                            Process proc = Process.GetCurrentProcess();

                            sb.AppendLine("ComputerInfo : ProcessName : " + proc.ProcessName);
                            sb.AppendLine("PrivateMemorySize64 : " + proc.PrivateMemorySize64);
                            sb.AppendLine();
                            sb.AppendLine("Computer");
                            foreach (var drive in System.IO.DriveInfo.GetDrives())
                            {
                                // Drives that are not ready, such as an empty removable drive, are
                                // skipped because reading their sizes would throw.
                                if (drive.IsReady)
                                {
                                    sb.AppendLine("Logical Disk " + drive.Name + " Size = " + drive.TotalSize + " bytes");
                                    sb.AppendLine("Logical Disk " + drive.Name + " FreeSpace = " + drive.TotalFreeSpace + "bytes");
                                }
                            }
                            sb.AppendLine();
                            ObjectQuery wmiQuery = new ObjectQuery("SELECT * FROM Win32_LogicalMemoryConfiguration");
                            ManagementObjectSearcher searcher = new ManagementObjectSearcher(wmiQuery);
                            foreach (ManagementObject mo in searcher.Get())
                            {
                                sb.AppendLine("Total Space = " + mo["TotalPageFileSpace"]);
                                sb.AppendLine("Total Physical Memory = " + mo["TotalPhysicalMemory"]);
                                sb.AppendLine("Total Virtual Memory = " + mo["TotalVirtualMemory"]);
                                sb.AppendLine("Available Virtual Memory = " + mo["AvailableVirtualMemory"]);
                            }
                        }
                        catch (Exception)
                        {
                            sb.AppendLine("ComputerInfo : no info");

                        }

                        if (exception.InnerException != null)
                            sb.AppendLine(SetInnerException(exception.InnerException));

                        m_WCFErrorManager.SetExeption(sb.ToString(), m_AppId, m_SourceId);
                    }
                    catch (Exception)
                    {
                        // Reached when sending fails or when anything outside the system-data
                        // block throws, including a null exception argument. It builds a shorter
                        // report without process, drive or memory data and sends it through a new
                        // client. A null argument fails again here and ends in UnexpectedError.
                        try
                        {
                            m_WCFErrorManager = new GallefenUpdate.ErrorService.ErrorManagerServiceClient("BasicHttpBinding_IErrorManagerService");
                            StringBuilder sb = new StringBuilder();
                            sb.AppendLine("Error from station VZFSE : " + System.Environment.MachineName + " and user : " + System.Environment.UserName);
                            sb.AppendLine("Exception type : " + exception.GetType().ToString());
                            sb.AppendLine("Message : " + exception.Message);
                            sb.AppendLine("StackTrace : " + exception.StackTrace);
                            if (exception.InnerException != null)
                                sb.AppendLine(SetInnerException(exception.InnerException));

                            m_WCFErrorManager.SetExeption(sb.ToString(), m_AppId, m_SourceId);
                        }
                        catch (Exception ex)
                        {
                            UnexpectedError(ex);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
        }


        /// <summary>
        /// Formats one level of the chain and recurses into the next, giving one separator block
        /// per nested exception. For example, if A wraps B and B wraps C, the call on B returns B's
        /// block followed by C's block.
        /// </summary>
        private string SetInnerException(Exception exception)
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendLine("---------------------InnerException-----------------");
            sb.AppendLine("Message : " + exception.Message);
            sb.AppendLine("StackTrace : " + exception.StackTrace);
            if (exception.InnerException != null)
                sb.AppendLine(SetInnerException(exception.InnerException));

            return sb.ToString();
        }

        public void SetWarning(string message)
        {
            //Avertissement
            if (DebugMode)
            {
                try
                {
                    m_WCFErrorManager.SetWarning(message, m_AppId, m_SourceId);
                }
                catch (Exception)
                {
                    try
                    {
                        m_WCFErrorManager = new GallefenUpdate.ErrorService.ErrorManagerServiceClient("BasicHttpBinding_IErrorManagerService");
                        m_WCFErrorManager.SetWarning(message, m_AppId, m_SourceId);
                    }
                    catch (Exception ex)
                    {
                        UnexpectedError(ex);
                    }
                }
            }
        }
        #endregion

        #region private method

        /// <summary>
        /// Last-resort sink when the service cannot be reached. It writes an Error entry to the
        /// "Gallefen" log and creates the source and log first if they are missing. Creating a
        /// source usually needs administrative rights. That failure and any other are swallowed, so
        /// this method never throws.
        /// </summary>
        private void UnexpectedError(Exception exception)
        {
            try
            {
                EventLog EventLogVZEventManager = new EventLog();
                EventLogVZEventManager.BeginInit();
                EventLogVZEventManager.EndInit();

                if (!EventLog.SourceExists("Gallefen"))
                    EventLog.CreateEventSource("Gallefen", "Gallefen");
                EventLogVZEventManager.Source = "Gallefen";
                EventLogVZEventManager.Log = "Gallefen";

                EventLogVZEventManager.WriteEntry("Error from station VZFSE : " + System.Environment.MachineName + " and user : " + System.Environment.UserName
                    + "\nMessage : " + exception.Message
                    + "\nStackTrace : " + exception.StackTrace
                    + "\nHelp link : " + exception.HelpLink, EventLogEntryType.Error);
                EventLogVZEventManager.Dispose();
            }
            catch (Exception)
            {
            }
        }

        #endregion

        #region IDisposable Members

        /// <summary>
        /// Releases nothing, so the call in the constructor's failure path has no effect.
        /// </summary>
        public void Dispose()
        {
        }

        #endregion
    }
}
