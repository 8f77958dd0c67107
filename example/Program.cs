/*
 * Runs the same send-and-receive sequence on two communicators in turn: first a UDP simulation,
 * then a Vector communicator. The one Program object is both the log and the frame receiver for
 * each of them. For each communicator, run registers the receiver, starts it, sends two frames,
 * waits, then stops and disposes it.
 */
using System;
using System.Net;
using System.Threading;
using SharedObjects;
using SharedObjects.UdpServer;
using VectorComm;

namespace Example
{
    /// <summary>
    /// Sends a few frames through each communicator and prints what its receive thread hands on.
    /// The first argument is the broadcast address of the UDP simulation.
    /// </summary>
    public class Program : ILogging, IDataReceiver
    {
        public static void Main(string[] args)
        {
            Program program = new Program();

            UdpCanSimulation udpCanSimulation = new UdpCanSimulation(47300);
            // args[0] is read without a check, so starting with no argument throws before any
            // frame is sent.
            udpCanSimulation.broadcastAddress = IPAddress.Parse(args[0]);
            program.run("UdpCanSimulation", udpCanSimulation);

            program.run("VectorCanCommunicator", new VectorCanCommunicator("ExampleBus", program, 5));
        }

        private void run(string name, ICanCommunicator iCanCommunicator)
        {
            appendTextLn(name + ":");
            iCanCommunicator.addDataReceiver(this);
            iCanCommunicator.startCan();
            iCanCommunicator.send(0x123, new byte[] { 0x01, 0x02, 0x03 });
            iCanCommunicator.send(0x18DAF110, new byte[] { 0x02, 0x10 });
            // The 500 ms pause gives the receive thread time to hand frames on before stopCan ends
            // reception.
            Thread.Sleep(500);
            iCanCommunicator.stopCan();
            iCanCommunicator.Dispose();
        }

        public void appendText(string text)
        {
            Console.Write(text);
        }

        public void appendTextLn()
        {
            Console.WriteLine();
        }

        public void appendTextLn(string text)
        {
            Console.WriteLine(text);
        }

        public void setCanCommunicator(ICanCommunicator iCanCommunicator)
        {
        }

        public void receiveData(uint id, byte[] data, ushort flags, ulong res1, ulong res2)
        {
            // Offset 0 prints the whole payload, so the first frame shows as "  0x123: 01 02 03".
            appendTextLn("  0x" + id.ToString("X") + ": " + Utils.arrayToString(data, 0));
        }
    }
}
