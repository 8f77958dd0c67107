using System.Collections.Concurrent;
using System.Text;
using SharedObjects;
using Xunit;

namespace Tests
{
    /// <summary>
    /// An IDataReceiver that keeps each frame, as (id, payload), for the test to take
    /// </summary>
    public class FrameCollector : IDataReceiver
    {
        public BlockingCollection<Frame> frames = new BlockingCollection<Frame>();
        private ICanCommunicator iCanCommunicator;

        /// <summary>
        /// A collector given its communicator removes itself from it on its first frame
        /// </summary>
        public void setCanCommunicator(ICanCommunicator iCanCommunicator)
        {
            this.iCanCommunicator = iCanCommunicator;
        }

        public void receiveData(uint id, byte[] data, ushort flags, ulong res1, ulong res2)
        {
            frames.Add(new Frame { id = id, data = data });
            if (iCanCommunicator != null)
            {
                iCanCommunicator.removeDataReceiver(this);
            }
        }

        /// <summary>
        /// The next frame received, waiting up to 3 s for it
        /// </summary>
        public Frame next()
        {
            Frame frame;
            Assert.True(frames.TryTake(out frame, 3000), "no frame received");
            return frame;
        }
    }

    public class Frame
    {
        public uint id;
        public byte[] data;
    }

    /// <summary>
    /// An ILogging that keeps the text written to it
    /// </summary>
    public class LogCollector : ILogging
    {
        public StringBuilder text = new StringBuilder();

        public void appendText(string text)
        {
            lock (this.text)
            {
                this.text.Append(text);
            }
        }

        public void appendTextLn()
        {
            appendText(Utils.CRLF);
        }

        public void appendTextLn(string text)
        {
            appendText(text + Utils.CRLF);
        }
    }
}
