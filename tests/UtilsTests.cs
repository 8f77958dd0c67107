/*
 * Tests the Utils helpers that read a hex number from a ComboBox's text and print bytes as
 * space-separated uppercase hex. Text that is not a number reads as 0, and null gives an empty
 * string. arrayToString starts at its offset, so offset 1 skips the leading 0x02.
 */
using System.Windows.Forms;
using SharedObjects;
using Xunit;

namespace Tests
{
    public class UtilsTests
    {
        [Fact]
        public void getNumValueReadsHexTextOfComboBox()
        {
            using (ComboBox comboBox = new ComboBox())
            {
                comboBox.Text = "0x1A";
                Assert.Equal(26u, Utils.getNumValue(comboBox));
                comboBox.Text = "none";
                Assert.Equal(0u, Utils.getNumValue(comboBox));
            }
        }

        [Fact]
        public void bytesBecomeHexText()
        {
            Assert.Equal("01 AB", Utils.listToHexString(new byte[] { 0x01, 0xAB }));
            Assert.Equal("", Utils.listToHexString(null));
            Assert.Equal("01 AB", Utils.arrayToString(new byte[] { 0x02, 0x01, 0xAB }, 1));
            Assert.Equal("", Utils.arrayToString(null, 1));
        }
    }
}
