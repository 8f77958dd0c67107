using System.Net;
using SharedObjects.UdpServer;
using Xunit;

namespace Tests
{
    /// <summary>
    /// Two simulations on one port of their own, broadcasting on the loopback network only
    /// </summary>
    public class UdpCanSimulationTests
    {
        /// <summary>
        /// The broadcast address and the receiver are set before startCan, so the receiver is
        /// already registered when reception begins.
        /// </summary>
        private static UdpCanSimulation startSimulation(int port, FrameCollector receiver)
        {
            UdpCanSimulation simulation = new UdpCanSimulation(port);
            simulation.broadcastAddress = IPAddress.Parse("127.255.255.255");
            simulation.addDataReceiver(receiver);
            simulation.startCan();
            return simulation;
        }

        [Fact]
        public void frameReachesBothSimulations()
        {
            FrameCollector receiverA = new FrameCollector();
            FrameCollector receiverB = new FrameCollector();
            // Both instances bind port 47301, and the using blocks dispose them even when an
            // assertion fails.
            using (UdpCanSimulation a = startSimulation(47301, receiverA))
            using (UdpCanSimulation b = startSimulation(47301, receiverB))
            {
                a.send(0x18DAF110, new byte[] { 0x02, 0x10 });

                foreach (FrameCollector receiver in new[] { receiverA, receiverB })
                {
                    // next waits up to 3 s for each receiver, so a lost frame fails with "no frame
                    // received" instead of hanging the test.
                    Frame frame = receiver.next();
                    Assert.Equal(0x18DAF110u, frame.id);
                    Assert.Equal(new byte[] { 0x02, 0x10 }, frame.data);
                }
            }
        }

        [Fact]
        public void frameWithEmptyPayloadIsDropped()
        {
            FrameCollector receiver = new FrameCollector();
            using (UdpCanSimulation a = startSimulation(47302, new FrameCollector()))
            using (UdpCanSimulation b = startSimulation(47302, receiver))
            {
                // The empty frame goes first; had it been delivered, next would return 0x100, so
                // getting 0x101 shows that it was dropped.
                a.send(0x100, new byte[0]);
                a.send(0x101, new byte[] { 0x01 });

                Assert.Equal(0x101u, receiver.next().id);
            }
        }

        [Fact]
        public void receiverAddedTwiceGetsFrameOnceAndNoneWhenRemoved()
        {
            FrameCollector receiver = new FrameCollector();
            FrameCollector removed = new FrameCollector();
            FrameCollector leaving = new FrameCollector();
            using (UdpCanSimulation a = startSimulation(47303, new FrameCollector()))
            using (UdpCanSimulation b = startSimulation(47303, receiver))
            {
                // startSimulation already added this receiver, so the test can only pass if the
                // two frames come out once each, as 0x1 then 0x2, and not with 0x1 twice.
                b.addDataReceiver(receiver);
                b.addDataReceiver(removed);
                b.removeDataReceiver(removed);
                b.addDataReceiver(leaving);
                // Once it has its communicator, leaving calls removeDataReceiver inside
                // receiveData on its first frame, so it should hold 0x1 only.
                leaving.setCanCommunicator(b);

                a.send(0x1, new byte[] { 0x01 });
                a.send(0x2, new byte[] { 0x02 });
                Assert.Equal(0x1u, receiver.next().id);
                Assert.Equal(0x2u, receiver.next().id);
                // every receiver has been called for the first frame by now
                Assert.Empty(removed.frames);
                // removing itself on the receive thread leaves the others their frames
                Assert.Single(leaving.frames);
            }
        }

        [Fact]
        public void restartedSimulationReceivesAgain()
        {
            FrameCollector receiver = new FrameCollector();
            using (UdpCanSimulation simulation = startSimulation(47304, receiver))
            {
                simulation.send(0x2, new byte[] { 0x02 });
                Assert.Equal(0x2u, receiver.next().id);
                // Stopping and starting the same instance checks that reception can be brought up
                // again after stopCan.
                simulation.stopCan();
                simulation.startCan();
                simulation.send(0x3, new byte[] { 0x03 });

                Assert.Equal(0x3u, receiver.next().id);
            }
        }
    }
}
