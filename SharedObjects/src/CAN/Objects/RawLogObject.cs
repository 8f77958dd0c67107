/*
 * Holds one logged CAN frame (capture time in ticks, source address, mode, PID, declared length
 * and payload) and serializes it through ISerializable under named keys. The protected constructor
 * reads back the same six keys that GetObjectData writes, so renaming a key in one place means
 * renaming it in the other. ToString(t0) formats the frame with its time relative to a reference
 * tick count.
 */
using System.Runtime.Serialization;
using System;

namespace SharedObjects.CAN.Objects {
	/// <summary>
	/// A CAN message
	/// </summary>
    [Serializable]
	public class RawLogObject : ISerializable
	{
		public long timestamp{get;set;}
        public uint sourceAddress{get;set;}
        public byte mode{get;set;}
        public uint pid_int{get;set;}
        public uint dataLen{get;set;}
        public byte[] data{get;set;}

        #region ISerializable Members
        public void GetObjectData(SerializationInfo info, StreamingContext ctx)
        {
            if (info != null)
            {
                info.AddValue("timestamp", this.timestamp);
                info.AddValue("sourceAddress", this.sourceAddress);
                info.AddValue("mode", this.mode);
                info.AddValue("pid_int", this.pid_int);
                info.AddValue("dataLen", this.dataLen);
                info.AddValue("data", this.data);
            }
        }
        #endregion
        

        public RawLogObject()
        {
            // DateTime ticks are 100-nanosecond units of local time, which is why ToString divides
            // by 10,000,000 to get seconds.
            this.timestamp = DateTime.Now.Ticks;
            this.sourceAddress = 0x0;
            this.mode = 0x00;
            this.pid_int = 0x0;
            this.dataLen = 0x00;
            this.data = new byte[0];
        }

        public RawLogObject(uint sourceAddress, byte mode, uint pid_int, uint dataLen, byte[] data)
        {
            this.timestamp = DateTime.Now.Ticks;
            this.sourceAddress = sourceAddress;
            this.mode = mode;
            this.pid_int = pid_int;
            this.dataLen = dataLen;
            // The caller's array is kept, not copied, so later changes to it show up in this
            // object.
            this.data = data;
        }

        #region Serializable constructor
        protected RawLogObject(SerializationInfo info, StreamingContext ctx) {
            if (info != null) {
                this.timestamp = (long)info.GetValue("timestamp", typeof(long));
                this.sourceAddress = (uint)info.GetValue("sourceAddress", typeof(uint));
                this.mode = (byte)info.GetValue("mode", typeof(byte));
                this.pid_int = (uint)info.GetValue("pid_int", typeof(uint));
                this.dataLen = (uint)info.GetValue("dataLen", typeof(uint));
                this.data = (byte[])info.GetValue("data", typeof(byte[]));
            }
        }
        #endregion

        public string ToString(long t0)
        {
            string retStr = string.Empty;

            // Worked example: timestamp - t0 = 15,000,000 ticks gives 1.5 seconds, printed as
            // "1.500"; the format adds group separators and always shows three decimals.
            retStr += "TS: " + ((timestamp-t0)/10000000.0).ToString("#,##0.000");            
            retStr += ", Addr: 0x" + sourceAddress.ToString("X2");
            retStr += ", Mode: 0x" + mode.ToString("X2");
            // X2 pads to at least two hex digits but prints wider values in full, so a pid_int of
            // 0x1234 shows as "1234".
            retStr += ", PID: 0x" + pid_int.ToString("X2");
            retStr += ", DATA: [";

            string retStr2 = string.Empty;
            // The bytes are joined with single spaces and no leading space, and an empty array
            // yields "[]".
            foreach (byte d in data) {
                if (!string.IsNullOrEmpty(retStr2)) {
                    retStr2 += " ";
                }
                retStr2 += d.ToString("X2");
            }
            retStr += retStr2 + "] (" + this.dataLen + " bytes)";

            return retStr;
        }
    }
}
