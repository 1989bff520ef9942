/*
 * Helpers shared by the Bluetooth module response types. They decode received bytes as UTF-8,
 * strip CR and LF characters, and reformat a run of hex digits as a colon-separated address.
 */
using System;
using System.Globalization;
using System.Text;
using DormeTix.Unity.EmbeddedSystem.IO;
using Response_Base = DormeTix.Unity.EmbeddedSystem.IO.Response;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth
{
    public abstract class Response : Response_Base
    {
        internal static string GetString(byte[] bytes)
        {
            return Encoding.UTF8.GetString(bytes);
        }

        internal static string RemoveCarriageReturnAndLineFeed(string str)
        {
            // Null and empty input both come back as an empty string, so callers never get null
            // from here.
            if (string.IsNullOrEmpty(str))
            {
                return string.Empty;
            }
            str = str.Replace("\r", "");
            str = str.Replace("\n", "");
            return str;
        }

        /// <summary>
        /// Reads only the first 12 characters, as six two-character pairs, and ignores anything
        /// after them. For example, "0123456789ab" becomes "01:23:45:67:89:AB": a colon follows
        /// each pair except the last one (i = 10). Input shorter than 12 characters, or any pair
        /// that byte.TryParse rejects as hex, gives DEFAULT_ADDRESS instead of a partial result.
        /// </summary>
        internal static string HaxToAddressString(string address)
        {
            if (string.IsNullOrEmpty(address))
            {
                return string.Empty;
            }
            if (address.Length < 12)
            {
                return Bluetooth.Module.DEFAULT_ADDRESS;
            }
            StringBuilder addressStr = new StringBuilder();
            for (int i = 0; i < 12; i += 2)
            {
                string byteString = $"{address[i]}{address[i + 1]}";

                if (!byte.TryParse(byteString, NumberStyles.HexNumber, null, out _))
                {
                    return Bluetooth.Module.DEFAULT_ADDRESS;
                }
                addressStr.Append(byteString);
                if (i < 10)
                {
                    addressStr.Append(":");
                }
            }
            return addressStr.ToString().ToUpper();
        }
    }
}
