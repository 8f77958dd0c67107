namespace SharedObjects
{
	/// <summary>
	/// Consumer of bus frames; receiveData may be called from a background thread.
	/// </summary>
	public interface IDataReceiver
	{
        /// <summary>
        /// Provides an instance of the ICanCommunicator
        /// </summary>
        /// <param name="iCanCommunicator">The communicator</param>
        void setCanCommunicator(ICanCommunicator iCanCommunicator);
		
		
		/// <summary>
		/// Enables you to provide the incoming data
		/// </summary>
		/// <param name="id">The DeviceID/CAN-ID</param>
		/// <param name="data">The payloaded data</param>
		/// <param name="flags">command flags</param>
		/// <param name="res1">reserved data</param> 
		/// <param name="res2">reserved data</param> 
        void receiveData(uint id, byte[] data, ushort flags, ulong res1, ulong res2);
	}
}
