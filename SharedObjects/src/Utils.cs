using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace SharedObjects
{
    public static class Utils
    {
         public const string CRLF = "\r\n";
         /// <summary>
        /// Extracts the UI numbers out of the UI-string of some ComboBoxes
        /// </summary>
        /// <param name="sender">The caller</param>
        /// <returns>The number</returns>
        public static uint getNumValue(object sender)
        {
            ComboBox cbSender = (ComboBox)sender;
            uint retValue = 0;
            try
            {
                //get the number out of the string, cut the 0x away and convert it to uint
                retValue = Convert.ToUInt32(cbSender.Text.Substring(2), 16);
            }
            catch
            {
                //do nothing, simply return 0 of maybe an invalid string was selected
            }
            return retValue;
        }

        /// <summary>
        /// Converts a list into a hex-coded string
        /// </summary>
        /// <param name="response">The data</param>
        /// <returns>A hex coded string</returns>
        public static string listToHexString(IList<byte> response)
        {
            string retStr = string.Empty;
            if (response != null)
            {
                foreach (byte b in response)
                {
                    if (!string.IsNullOrEmpty(retStr))
                    {
                        retStr += " ";
                    }
                    retStr += b.ToString("X2");
                }
            }
            return retStr;
        }

        /// <summary>
        /// Converts a byte array to a string
        /// </summary>
        /// <param name="data">The payload</param>
        /// <param name="startindex">Usually, you do not need the first bytes cause they contain a length indicator</param>
        /// <returns>A string containing the data</returns>
        public static string arrayToString(byte[] data, uint startindex)
        {
            string retValue = string.Empty;

            if (data != null)
            {
                for (uint n = startindex; n < data.Length; n++)
                {
                    if (!string.IsNullOrEmpty(retValue))
                    {
                        retValue += " ";
                    }
                    retValue += data[n].ToString("X2");
                }
            }
            return retValue;
        }
    }
}
