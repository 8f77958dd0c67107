/*
 * Tests how RawLogObject is written as text and whether it survives a BinaryFormatter round trip.
 * The first test fixes the culture so that the timestamp is printed in a known way. The second
 * test checks that each value given to the constructor comes back after deserialization.
 */
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using SharedObjects.CAN.Objects;
using Xunit;

namespace Tests
{
    public class RawLogObjectTests
    {
        [Fact]
        public void printsLogLineRelativeToT0()
        {
            CultureInfo culture = Thread.CurrentThread.CurrentCulture;
            // Invariant culture keeps "1.500" from printing as "1,500" under a decimal-comma
            // culture; the finally block puts the thread's culture back for later tests.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                RawLogObject record = new RawLogObject(0x7E8, 0x41, 0x0C, 2, new byte[] { 0x1A, 0xF8 });
                // With t0 set 15000000 units before the record's own timestamp, the expected text
                // shows 1.500, so one second is 10000000 of these units.
                long t0 = record.timestamp - 15000000;
                Assert.Equal("TS: 1.500, Addr: 0x7E8, Mode: 0x41, PID: 0x0C, DATA: [1A F8] (2 bytes)", record.ToString(t0));
                Assert.EndsWith("DATA: [] (0 bytes)", new RawLogObject().ToString(0));
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void binaryFormatterKeepsAllValues()
        {
            RawLogObject record = new RawLogObject(0x7E8, 0x41, 0x0C, 2, new byte[] { 0x1A, 0xF8 });
            BinaryFormatter formatter = new BinaryFormatter();
            MemoryStream stream = new MemoryStream();
            formatter.Serialize(stream, record);
            stream.Position = 0;
            RawLogObject copy = (RawLogObject)formatter.Deserialize(stream);

            Assert.Equal(record.timestamp, copy.timestamp);
            Assert.Equal(0x7E8u, copy.sourceAddress);
            Assert.Equal(0x41, copy.mode);
            Assert.Equal(0x0Cu, copy.pid_int);
            Assert.Equal(2u, copy.dataLen);
            Assert.Equal(new byte[] { 0x1A, 0xF8 }, copy.data);
        }
    }
}
