/*
 * Turns the Microchip module's text replies into lines, flags and single values for the
 * controller's typed Read calls. The base Response splits the raw bytes into trimmed, non-empty
 * lines with the prompt removed. Each subclass then reads its result from those lines, or from the
 * raw text when it must see the prompt.
 */
using System;
using System.Linq;

using DormeTix.CSharp.System;
using DormeTix.Unity.EmbeddedSystem.IO;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Microchip
{
    internal class Response : DormeTix.Unity.EmbeddedSystem.Bluetooth.Response
    {
        /// <summary>
        /// Printed after each reply; finding it in the raw text marks a reply as complete.
        /// </summary>
        internal const string PROMPT = "CMD>";

        // 응답을 줄 단위로 나눔 (빈 줄과 프롬프트 제외)
        internal string[] lines
        {
            get
            {
                if (bytes.IsNullOrEmpty()) { return new string[0]; }

                // Example: 'AOK\r\nCMD> ' becomes the single line 'AOK'. A line holding only the
                // prompt is dropped.
                return GetString(bytes).Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries)
                    .Select(line => line.Replace(PROMPT, "").Trim())
                    .Where(line => line.Length > 0)
                    .ToArray();
            }
        }

        internal bool isAccepted
        {
            // True if any line is exactly AOK, so other lines around it do not matter.
            get { return lines.Contains("AOK"); }
        }

        internal bool isRebooting
        {
            get { return lines.Contains("Rebooting"); }
        }

        // 프롬프트로 끝난 값 한 줄 (Err 이면 실패)
        internal string value
        {
            get
            {
                string[] result = lines;
                // Example: '03\r\nCMD> ' gives '03'. Two value lines, an Err line, or a reply cut
                // off before the prompt all give an empty string.
                if (result.Length != 1 || result[0] == "Err" || !GetString(bytes).Contains(PROMPT)) { return string.Empty; }

                return result[0];
            }
        }
    }

    internal class EnterCommandModeResponse : Response
    {
        internal bool isEntered
        {
            // Command mode counts as entered as soon as the prompt appears anywhere in the reply.
            get { return !bytes.IsNullOrEmpty() && GetString(bytes).Contains(PROMPT); }
        }
    }

    internal class ResetResponse : Response
    {
        internal bool isSucceeded
        {
            // Success requires a line reading exactly Rebooting.
            get { return isRebooting; }
        }
    }

    internal class RebootResponse : Response
    {
        internal bool isSucceeded
        {
            get { return isRebooting; }
        }
    }

    internal class GetNameResponse : Response
    {
        internal string name
        {
            get { return value; }
        }
    }

    internal class SetNameResponse : Response
    {
        internal bool isSucceeded
        {
            get { return isAccepted; }
        }
    }

    internal class GetAddressResponse : Response
    {
        internal string address
        {
            get
            {
                string line = lines.FirstOrDefault(l => l.StartsWith("BTA="));
                // Takes the 12 hex digits after BTA= in the dump. A missing or too short line
                // yields Module.DEFAULT_ADDRESS.
                if (line == null || line.Length < "BTA=".Length + 12) { return Module.DEFAULT_ADDRESS; }

                return HaxToAddressString(line.Substring("BTA=".Length, 12));
            }
        }
    }

    internal class GetBaudrateResponse : Response
    {
        internal Baudrate baudrate
        {
            get
            {
                // Maps the value back through the same codes the request uses; for example, '04'
                // gives _57600. A value with no matching code gives NONE.
                foreach (Baudrate baudrate in Enum.GetValues(typeof(Baudrate)))
                {
                    if (Request.GetBaudrateCode(baudrate) == value) { return baudrate; }
                }

                return Baudrate.NONE;
            }
        }
    }

    internal class SetBaudrateResponse : Response
    {
        internal bool isSucceeded
        {
            get { return isAccepted; }
        }
    }

    internal class SetPairAddressResponse : Response
    {
        internal bool isSucceeded
        {
            get { return isAccepted; }
        }
    }

    internal class ClearPairAddressResponse : Response
    {
        internal bool isSucceeded
        {
            get { return isAccepted; }
        }
    }
}
