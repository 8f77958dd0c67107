using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Net;
using System.Threading;

namespace SharedObjects.UdpServer
{
    /// <summary>
    /// Simulates a CAN bus over UDP broadcast: each datagram is a 4-byte big-endian ID followed by
    /// the payload, sent to broadcastAddress and received on the same port.
    /// </summary>
    public class UdpCanSimulation:ICanCommunicator
    {
        private IPEndPoint ipep;
        private UdpClient newsock;
        private Thread rxDataThread;
        private bool doRun;
        private int port;
        public long frameSpacing { get; set; }
        /// <summary>
        /// Where send broadcasts to; 255.255.255.255 unless set
        /// </summary>
        public IPAddress broadcastAddress { get; set; }

        private IList<IDataReceiver> iDataReceiverList = new List<IDataReceiver>();
        public UdpCanSimulation(int port) 
        {
            this.port = port;
            ipep = new IPEndPoint(IPAddress.Any, port);
            broadcastAddress = IPAddress.Broadcast;
            newsock = new UdpClient();
            newsock.EnableBroadcast = true;
            //adding reusing of the port
            newsock.Client.SetSocketOption(SocketOptionLevel.Socket,
                                       SocketOptionName.ReuseAddress, true);
            newsock.Client.Bind(ipep);        
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        #region ICanCommunicator Members

        //see interface for documentation
        public void removeDataReceiver(IDataReceiver iDataReceiver)
        {
            lock (iDataReceiverList)
            {
                if (iDataReceiverList.Contains(iDataReceiver))
                {
                    iDataReceiverList.Remove(iDataReceiver);
                }
            }
        }

        //see interface for documentation
        public void addDataReceiver(IDataReceiver iDataReceiver)
        {
            lock (iDataReceiverList)
            {
                if (!iDataReceiverList.Contains(iDataReceiver))
                {
                    iDataReceiverList.Add(iDataReceiver);
                }
            }
        }

        //see interface for documentation
        public void send(uint id, byte[] payload)
        {
            if (payload != null)
            {
                // Frame layout: ID 0x18DAF110 with payload {0x02,0x10} becomes 18 DA F1 10 02 10,
                // six bytes.
                byte[] s = new byte[payload.Length + 4];
                s[0] = (byte)((id >> 24) & 0xFF);
                s[1] = (byte)((id >> 16) & 0xFF);
                s[2] = (byte)((id >> 8) & 0xFF);
                s[3] = (byte)((id >> 0) & 0xFF);
                Array.Copy(payload, 0, s, 4, payload.Length);
                // Sending to the broadcast address also delivers the frame back to this socket, so
                // receivers get their own sends too.
                IPEndPoint broadcastEp = new IPEndPoint(broadcastAddress, port);
                newsock.Send(s, s.Length, broadcastEp);
            }
        }

        //see interface for documentation
        public void startCan()
        {
            // stopCan closed the socket; a restart binds a new one
            if (newsock.Client == null)
            {
                newsock = new UdpClient();
                newsock.EnableBroadcast = true;
                newsock.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
                newsock.Client.Bind(ipep);
            }
            doRun = true;
            rxDataThread = new Thread(rxDataThreadImpl);
            rxDataThread.Start();
        }

        //see interface for documentation
        public void stopCan()
        {
            // Closing the socket unblocks the Receive call in the receive thread, which otherwise
            // would wait for the next datagram.
            doRun = false;
            newsock.Close();
            if (rxDataThread != null)
            {
                rxDataThread.Abort();
            }
        }

        #endregion
        #region IDisposable Members

        #region IDisposable Implementation
        protected virtual void Dispose(bool disposing)
        {
            // Dispose only stops the bus; calling it before startCan still closes the socket.
            doRun = false;
            stopCan();
        }
        #endregion
        #endregion
        
        /// <summary>
        /// Background thread to receive the incoming data in an async manner
        /// </summary>
        private void rxDataThreadImpl() 
        {
            byte[] data = new byte[4096];
            IPEndPoint remoteEp = new IPEndPoint(IPAddress.Any, port);
            while (doRun)
            {
                // Receive blocks and returns a new array per datagram, so the 4096-byte buffer
                // above is replaced.
                try
                {
                    data = newsock.Receive(ref remoteEp);
                }
                catch (SocketException)
                {
                    // stopCan closed the socket
                    break;
                }
                catch (ObjectDisposedException)
                {
                    break;
                }
                // Frames of 4 bytes or fewer are dropped, so an ID with an empty payload is never
                // delivered.
                if (data.Length > 4)
                {
                    uint id = 0;
                    // Rebuilds the big-endian ID written by send.
                    for (int i = 0; i < 4; i++)
                    {
                        id <<= 8;
                        id |= data[i];
                    }
                    byte[] payload = new byte[data.Length - 4];
                    Array.Copy(data, 4, payload, 0, payload.Length);
                    // Receivers are called on the receive thread, not the UI thread, from a copy of
                    // the list, so that they may be added or removed meanwhile.
                    List<IDataReceiver> receivers;
                    lock (iDataReceiverList)
                    {
                        receivers = new List<IDataReceiver>(iDataReceiverList);
                    }
                    foreach (IDataReceiver iDataReceiver in receivers)
                    {
                        iDataReceiver.receiveData(id, payload, 0, 0, 0);
                    }
                }

            }        
        }
    }
}
