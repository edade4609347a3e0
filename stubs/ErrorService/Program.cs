// Stand-in for the Gallefen error service, which can't be had here: hosts IErrorManagerService
// with BasicHttpBinding and writes each message it receives as a line, until it is stopped.
using System;
using System.ServiceModel;
using System.Threading;

namespace GallefenUpdate.ErrorService
{
    public class ErrorManagerService : IErrorManagerService
    {
        #region Host

        public static ServiceHost Open(string address)
        {
            ServiceHost host = new ServiceHost(typeof(ErrorManagerService));
            host.AddServiceEndpoint(typeof(IErrorManagerService), new BasicHttpBinding(), address);
            host.Open();
            return host;
        }

        static void Main(string[] args)
        {
            string address = args.Length > 0 ? args[0] : "http://localhost:8733/ErrorManagerService";
            using (Open(address))
            {
                Console.WriteLine("Gallefen error service listening at " + address);
                Thread.Sleep(Timeout.Infinite);
            }
        }

        #endregion

        #region IErrorManagerService Members

        public void StartingMessage(string applicationName, int appId, int sourceId)
        {
            Write("StartingMessage", appId, sourceId, applicationName);
        }

        public void StartedMessage(string applicationName, int appId, int sourceId)
        {
            Write("StartedMessage", appId, sourceId, applicationName);
        }

        public void StoppingMessage(string applicationName, int appId, int sourceId)
        {
            Write("StoppingMessage", appId, sourceId, applicationName);
        }

        public void StoppedMessage(string applicationName, int appId, int sourceId)
        {
            Write("StoppedMessage", appId, sourceId, applicationName);
        }

        public void SetInformation(string message, int appId, int sourceId)
        {
            Write("SetInformation", appId, sourceId, message);
        }

        public void SetWarning(string message, int appId, int sourceId)
        {
            Write("SetWarning", appId, sourceId, message);
        }

        public void SetExeption(string message, int appId, int sourceId)
        {
            Write("SetExeption", appId, sourceId, message);
        }

        #endregion

        #region private method

        private static void Write(string operation, int appId, int sourceId, string text)
        {
            Console.WriteLine(operation + " appId=" + appId + " sourceId=" + sourceId + " : " + text);
        }

        #endregion
    }
}
