/*
 * Tests sending, receiving, the payload limit, the adapter name check and the spacing of sends.
 * Each test uses a bus name of its own so that frames never pass between tests. The third
 * constructor argument is the wait between sends in milliseconds, and 0 lets the first two tests
 * send back to back.
 */
using System;
using System.Diagnostics;
using VectorComm;
using Xunit;

namespace Tests
{
    /// <summary>
    /// VectorCanCommunicator on the vxlapi_NET20 stand-in's virtual bus: it sends on port 0 and
    /// its receive thread reads port 1 of the same bus.
    /// </summary>
    public class VectorCanCommunicatorTests
    {
        [Fact]
        public void sentFramesReachReceiverWithIdAndPayload()
        {
            FrameCollector receiver = new FrameCollector();
            FrameCollector leaving = new FrameCollector();
            using (VectorCanCommunicator comm = new VectorCanCommunicator("busReceive", new LogCollector(), 0))
            {
                comm.addDataReceiver(leaving);
                comm.addDataReceiver(receiver);
                // leaving is added first and removes itself on its first frame, which happens
                // while the receive thread is handing that frame to each receiver; receiver must
                // still get both frames.
                leaving.setCanCommunicator(comm);
                comm.startCan();

                comm.send(0x123, new byte[] { 0x01, 0x02, 0x03 });
                // 0x18DAF110 needs 29 bits, unlike 0x123, so the test covers an extended
                // identifier as well as a standard one.
                comm.send(0x18DAF110, new byte[] { 0x02, 0x10 });

                Frame standard = receiver.next();
                Assert.Equal(0x123u, standard.id);
                Assert.Equal(new byte[] { 0x01, 0x02, 0x03 }, standard.data);
                Frame extended = receiver.next();
                Assert.Equal(0x18DAF110u, extended.id);
                Assert.Equal(new byte[] { 0x02, 0x10 }, extended.data);
                // removing itself on the receive thread leaves the others their frames
                Assert.Single(leaving.frames);
            }
        }

        [Fact]
        public void oversizedPayloadIsLoggedAndNotSent()
        {
            FrameCollector receiver = new FrameCollector();
            LogCollector log = new LogCollector();
            using (VectorCanCommunicator comm = new VectorCanCommunicator("busOversized", log, 0))
            {
                comm.addDataReceiver(receiver);
                comm.startCan();

                // A classic CAN frame holds at most 8 data bytes; because 0x101 is the first id
                // that next returns, no frame with id 0x100 went out.
                comm.send(0x100, new byte[9]);
                comm.send(0x101, new byte[] { 0xAB });

                Assert.Equal(0x101u, receiver.next().id);
                Assert.Contains("Trying to send more data (9 bytes) than can fit in a CAN frame.", log.text.ToString());
            }
        }

        [Fact]
        public void emptyAdapterNameFailsCheckPort()
        {
            // An empty adapter name makes the constructor throw a plain Exception, so there is no
            // object left to dispose.
            Exception e = Assert.Throws<Exception>(() => new VectorCanCommunicator("", new LogCollector(), 0));
            Assert.Equal("CheckPort failed.", e.Message);
        }

        [Fact]
        public void sendsKeepFrameSpacing()
        {
            // startCan is never called, so only the sending path is timed, with no receive thread
            // running.
            using (VectorCanCommunicator comm = new VectorCanCommunicator("busSpacing", new LogCollector(), 50))
            {
                Stopwatch watch = Stopwatch.StartNew();
                for (int i = 0; i < 3; i++)
                {
                    comm.send(0x200, new byte[] { (byte)i });
                }
                // the first send does not wait, the next two wait 50 ms each
                Assert.True(watch.ElapsedMilliseconds >= 95, "took " + watch.ElapsedMilliseconds + " ms");
            }
        }
    }
}
