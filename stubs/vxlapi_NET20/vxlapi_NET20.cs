// Stand-in for Vector's XL driver library (.NET wrapper) and the CAN interface behind it: a
// virtual CAN bus in this process, one bus per name with two channels (ports 0 and 1) each.
// Only the members that VectorComm calls are here.

using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace vxlapi_NET20
{
    public class XLClass
    {
        public enum XLstatus
        {
            XL_SUCCESS = 0,
            XL_ERR_QUEUE_IS_EMPTY = 1,
        }

        public struct xl_driver_config
        {
            public uint dllVersion;
        }

        public struct xl_can_msg
        {
            public uint id;
            public ushort flags;
            public ushort dlc;
            public ulong res1;
            public byte[] data;
            public ulong res2;
        }

        public struct xl_tag_data
        {
            public xl_can_msg can_Msg;
        }

        public struct xl_event
        {
            public xl_tag_data tagData;
        }
    }

    public class XLDriver
    {
        /// <summary>
        /// The stand-in's own version 1.0.0, packed as major (8 bits), minor (8 bits) and build
        /// (16 bits)
        /// </summary>
        private const uint stubVersion = 0x01000000;

        /// <summary>
        /// Only dllVersion is set, and always to the fixed stubVersion; the real XL_GetDriverConfig
        /// fills the whole driver configuration, including channel details, from the installed
        /// driver.
        /// </summary>
        public XLClass.XLstatus XL_GetDriverConfig(ref XLClass.xl_driver_config config)
        {
            config.dllVersion = stubVersion;
            return XLClass.XLstatus.XL_SUCCESS;
        }

        public string VersionToString(uint version)
        {
            return (version >> 24) + "." + ((version >> 16) & 0xFF) + "." + (version & 0xFFFF);
        }
    }

    public class xlSingleChannelCAN_Port
    {
        /// <summary>
        /// The active ports of each bus, by name
        /// </summary>
        private static Dictionary<string, List<xlSingleChannelCAN_Port>> buses = new Dictionary<string, List<xlSingleChannelCAN_Port>>();

        private string name;
        private int port;
        private Queue<XLClass.xl_can_msg> rxQueue = new Queue<XLClass.xl_can_msg>();

        /// <summary>
        /// The receive event, a Linux eventfd, signalled for each queued frame
        /// </summary>
        public int eventHandle { get; private set; }

        public xlSingleChannelCAN_Port(string name, int port)
        {
            this.name = name;
            this.port = port;
            eventHandle = -1;
        }

        public bool xlCheckPort()
        {
            if (string.IsNullOrEmpty(name) || (port != 0 && port != 1))
            {
                return false;
            }
            if (eventHandle < 0)
            {
                eventHandle = eventfd(0, 0);
            }
            return eventHandle >= 0;
        }

        public void xlActivate()
        {
            lock (buses)
            {
                if (!buses.ContainsKey(name))
                {
                    buses[name] = new List<xlSingleChannelCAN_Port>();
                }
                if (!buses[name].Contains(this))
                {
                    buses[name].Add(this);
                }
            }
        }

        public void xlTransmit(uint id, ushort dlc, ulong data)
        {
            XLClass.xl_can_msg msg = new XLClass.xl_can_msg();
            msg.id = id;
            msg.dlc = dlc;
            msg.data = new byte[8];
            // Byte 0 is the lowest 8 bits of data.
            for (int i = 0; i < dlc; i++)
            {
                msg.data[i] = (byte)(data >> (8 * i));
            }

            lock (buses)
            {
                List<xlSingleChannelCAN_Port> bus;
                if (buses.TryGetValue(name, out bus))
                {
                    foreach (xlSingleChannelCAN_Port other in bus)
                    {
                        if (other != this)
                        {
                            other.rxQueue.Enqueue(msg);
                            ulong one = 1;
                            write(other.eventHandle, ref one, (IntPtr)8);
                        }
                    }
                }
            }
        }

        public XLClass.XLstatus xlReceive(ref XLClass.xl_event ev)
        {
            lock (buses)
            {
                if (rxQueue.Count == 0)
                {
                    return XLClass.XLstatus.XL_ERR_QUEUE_IS_EMPTY;
                }
                ev.tagData.can_Msg = rxQueue.Dequeue();
                return XLClass.XLstatus.XL_SUCCESS;
            }
        }

        [DllImport("libc", SetLastError = true)]
        private static extern int eventfd(uint initval, int flags);

        [DllImport("libc", SetLastError = true)]
        private static extern IntPtr write(int fd, ref ulong buf, IntPtr count);
    }
}
