/*
 * Wraps two Vector XL CAN ports on the same named channel: index 0 transmits and index 1 receives.
 * The constructor checks the transmit port and logs the driver DLL version. startCan activates
 * both ports and starts a background thread. That thread waits on the receive port's event, drains
 * every queued frame, and hands each one to a snapshot of the registered receivers. send packs up
 * to 8 bytes into one frame and keeps at least frameSpacing milliseconds between transmissions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;


using vxlapi_NET20;
using SharedObjects;

namespace VectorComm
{
    public class VectorCanCommunicator : ICanCommunicator, IDisposable
    {
        /// <summary>
        /// Loop flag for the receive thread; startCan sets it, and stopCan and Dispose clear it.
        /// </summary>
        private bool doRun;

        private xlSingleChannelCAN_Port txPort; //Transmit port
        private xlSingleChannelCAN_Port rxPort; //Receive port

        /// <summary>
        /// Guarded by locking the list itself, because the receive thread reads it while callers
        /// add or remove receivers.
        /// </summary>
        private IList<IDataReceiver> iDataReceiverList = new List<IDataReceiver>();
        private ILogging iAppender;

        private Thread rxDataThread;

        /// <summary>
        /// Serializes send so the spacing check and the update of t0 happen as one step per frame.
        /// </summary>
        private Object lockObject = new Object();

        /// <summary>
        /// Minimum gap between sends in milliseconds, because send compares it with elapsed ticks
        /// divided by 10000.
        /// </summary>
        public long frameSpacing { get; set; }
        /// <summary>
        /// DateTime ticks of the most recent send; it starts at 0, so the first send never waits.
        /// </summary>
        private long t0;

        /// <summary>
        /// Throws if the transmit port fails its check, so a constructed instance always has a
        /// checked transmit port.
        /// </summary>
        public VectorCanCommunicator(String name, ILogging iAppender, long frameSpacing)
        {
            this.iAppender = iAppender;
            dllVersion = string.Empty;
            this.frameSpacing = frameSpacing;

            txPort = new xlSingleChannelCAN_Port(name, 0);
            rxPort = new xlSingleChannelCAN_Port(name, 1);

            

            if (txPort.xlCheckPort() == false)
            {
                throw new Exception("CheckPort failed.");
            }

            XLDriver drv = new XLDriver();
            XLClass.xl_driver_config config = new XLClass.xl_driver_config();
            drv.XL_GetDriverConfig(ref config);
            dllVersion = drv.VersionToString(config.dllVersion);

            this.iAppender.appendTextLn("VectorCanCommunicator initialized, dllVersion=" + dllVersion);
        }

        public string dllVersion { get; private set; }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        public void addDataReceiver(IDataReceiver iDataReceiver)
        {
            lock (iDataReceiverList)
            {
                iDataReceiverList.Add(iDataReceiver);
            }
        }

        public void removeDataReceiver(IDataReceiver iDataReceiver)
        {
            lock (iDataReceiverList)
            {
                iDataReceiverList.Remove(iDataReceiver);
            }
        }

        /// <summary>
        /// Does nothing if the receive port fails its check: no activation and no thread.
        /// </summary>
        public void startCan()
        {
            if (rxPort.xlCheckPort())
            {
                txPort.xlActivate();
                rxPort.xlActivate();

                doRun = true;

                rxDataThread = new Thread(rxDataThreadImpl);
                rxDataThread.Start();
            }
        }

        /// <summary>
        /// Clears the flag first, then aborts the thread, which may be blocked for up to 1 s in the
        /// wait.
        /// </summary>
        public void stopCan()
        {
            doRun = false;
            if (rxDataThread != null)
            {
                rxDataThread.Abort();
            }
        }

        public void send(UInt32 id, byte[] payload)
        {
            if (payload != null)
            {
                lock (lockObject)
                {
                    //time since last tx
                    long dtTicks = DateTime.Now.Ticks - t0;

                    // Example: frameSpacing 10, last send 30000 ticks ago, so 30000/10000 = 3 ms
                    // have passed and the delay is 7 ms.
                    long delayMS = frameSpacing - dtTicks / 10000;

                    if (delayMS > 0)
                    {
                        // A computed delay of 1000 ms or more is not slept at all; the frame goes
                        // out at once.
                        if (delayMS < 1000)
                        {
                            Thread.Sleep((int)delayMS);
                        }
                    }

                    // Taken after the sleep, so the next gap is measured from this frame's actual
                    // send.
                    t0 = DateTime.Now.Ticks;

                    UInt64 payload64 = 0;
                    if (payload.Length <= 8)
                    {
                        UInt16 payloadlen = (UInt16)payload.Length;

                        for (int i = 0; i < payloadlen; i++)
                        {
                            // Little-endian packing: payload {0x11, 0x22} gives 0x2211.
                            payload64 = payload64 | ((UInt64)payload[i] << (8 * i));
                        }

                        // IDs of 2048 or more do not fit 11 bits, so bit 31 marks them as
                        // extended; for example, 0x800 becomes 0x80000800.
                        if (id >= 2048) // require extended format
                        {
                            id = id | 0x80000000;
                        }

                        txPort.xlTransmit(id, payloadlen, payload64);
                    }
                    else
                    {
                        // Oversized payloads are logged with the caller's stack trace and are
                        // never transmitted.
                        iAppender.appendTextLn("Trying to send more data (" + payload.Length + " bytes) than can fit in a CAN frame.");

                        StackTrace st = new StackTrace();
                        iAppender.appendTextLn(st.ToString());
                    }
                }
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            doRun = false;
            stopCan();
        }

        private void rxDataThreadImpl()
        {
            XLClass.xl_event ev = new XLClass.xl_event();
            XLClass.XLstatus stat = XLClass.XLstatus.XL_SUCCESS;

            while (doRun)
            {
                // The 1-second timeout lets the loop recheck doRun even when no frames arrive.
                WaitResult waitResult = (WaitResult)NativeMethods.WaitForSingleObject((IntPtr)rxPort.eventHandle, 1000); //waiting on event, the return value contains further information

                if (waitResult != WaitResult.WAIT_TIMEOUT)
                {
                    stat = XLClass.XLstatus.XL_SUCCESS; //receive all pending messages
                    // Drain every queued frame per signal, not just one, until the queue is empty or
                    // xlReceive fails.
                    while (stat == XLClass.XLstatus.XL_SUCCESS)
                    {
                        stat = rxPort.xlReceive(ref ev);
                        if (stat == XLClass.XLstatus.XL_SUCCESS)
                        {
                            // Only the first dlc bytes of the driver's data buffer are passed on.
                            byte[] rxdata = new byte[ev.tagData.can_Msg.dlc];
                            Array.Copy(ev.tagData.can_Msg.data, rxdata, ev.tagData.can_Msg.dlc);

                            // A copy of the list, so that listeners may be added or removed meanwhile
                            List<IDataReceiver> receivers;
                            lock (iDataReceiverList)
                            {
                                receivers = new List<IDataReceiver>(iDataReceiverList);
                            }
                            foreach (IDataReceiver iDataReceiver in receivers)
                            {
                                // Clears bit 31 so receivers see the bare ID without the
                                // extended-format marker.
                                iDataReceiver.receiveData(ev.tagData.can_Msg.id & 0x7FFFFFFF, rxdata, ev.tagData.can_Msg.flags, ev.tagData.can_Msg.res1, ev.tagData.can_Msg.res2);
                            }
                        }
                    }
                }
            }
            iAppender.appendTextLn("Thread end");
        }
    }
}
