/*
 * Declares the WCF contract for the error service and a client proxy that sends each call to it.
 * All seven operations take a text plus two ints. None is marked one-way, so each call waits for
 * the service's reply. ErrorManagerServiceClient builds its channel from a named client endpoint
 * in the application config. Each method passes its arguments unchanged through that channel, so
 * failures such as an unreachable endpoint reach the caller as WCF exceptions.
 */
using System.ServiceModel;

namespace GallefenUpdate.ErrorService
{
    /// <summary>
    /// The client endpoint in config must name this exact ConfigurationName as its contract,
    /// otherwise the constructor cannot match an endpoint to this contract.
    /// </summary>
    [ServiceContract(ConfigurationName = "ErrorService.IErrorManagerService")]
    public interface IErrorManagerService
    {
        [OperationContract]
        void StartingMessage(string applicationName, int appId, int sourceId);

        [OperationContract]
        void StartedMessage(string applicationName, int appId, int sourceId);

        [OperationContract]
        void StoppingMessage(string applicationName, int appId, int sourceId);

        [OperationContract]
        void StoppedMessage(string applicationName, int appId, int sourceId);

        [OperationContract]
        void SetInformation(string message, int appId, int sourceId);

        [OperationContract]
        void SetWarning(string message, int appId, int sourceId);

        /// <summary>
        /// Operation names default to method names, so this name must stay identical to the one the
        /// service exposes or calls will not match.
        /// </summary>
        [OperationContract]
        void SetExeption(string message, int appId, int sourceId);
    }

    public class ErrorManagerServiceClient : ClientBase<IErrorManagerService>, IErrorManagerService
    {
        #region Constructor

        /// <summary>
        /// The name picks one endpoint element from the client section of the config; its address
        /// and binding come from there.
        /// </summary>
        public ErrorManagerServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }

        #endregion

        #region Public method

        public void StartingMessage(string applicationName, int appId, int sourceId)
        {
            // Channel is the proxy ClientBase opens on first use; every method below forwards the
            // same way.
            Channel.StartingMessage(applicationName, appId, sourceId);
        }

        public void StartedMessage(string applicationName, int appId, int sourceId)
        {
            Channel.StartedMessage(applicationName, appId, sourceId);
        }

        public void StoppingMessage(string applicationName, int appId, int sourceId)
        {
            Channel.StoppingMessage(applicationName, appId, sourceId);
        }

        public void StoppedMessage(string applicationName, int appId, int sourceId)
        {
            Channel.StoppedMessage(applicationName, appId, sourceId);
        }

        public void SetInformation(string message, int appId, int sourceId)
        {
            Channel.SetInformation(message, appId, sourceId);
        }

        public void SetWarning(string message, int appId, int sourceId)
        {
            Channel.SetWarning(message, appId, sourceId);
        }

        public void SetExeption(string message, int appId, int sourceId)
        {
            Channel.SetExeption(message, appId, sourceId);
        }

        #endregion
    }
}
