using System;

namespace SharedObjects
{
    /// <summary>
    /// An interface to encapsulate the CAN-communication. 
    /// This is done cause hardware CAN-interfaces have a different API than a pure SocketCAN-interface
    /// </summary>
    public interface ICanCommunicator: IDisposable
    {
        /// <summary>
        /// Meaning and unit depend on the implementation; the UDP simulation stores it but does not
        /// use it.
        /// </summary>
        long frameSpacing {get;set;}

        /// <summary>
        /// Removes an IDataReceiver from the list of IDataReceivers
        /// </summary>
        /// <param name="iDataReceiver">The IDataReceiver to remove</param>
        void removeDataReceiver(IDataReceiver iDataReceiver);

        /// <summary>
        /// Adds an IDataReceiver to the list of IDataReceivers
        /// </summary>
        /// <param name="iDataReceiver">The IDataReceiver to add</param>
        void addDataReceiver(IDataReceiver iDataReceiver);

        /// <summary>
        /// Sends data through the CAN-bus
        /// </summary>
        /// <param name="id">The CAN-Id of the data</param>
        /// <param name="payload">The payload</param>
        void send(uint id, byte[] payload);

        /// <summary>
        /// Starts communication
        /// </summary>
        void startCan();

        /// <summary>
        /// Stop communication
        /// </summary>
        void stopCan();
    }
}
