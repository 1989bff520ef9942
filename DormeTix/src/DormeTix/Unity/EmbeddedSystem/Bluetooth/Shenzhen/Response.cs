/*
 * Parses the module's text replies. Each response class computes its result lazily in a getter
 * from the inherited bytes. It decodes them, finds the echoed command text (the command without
 * its leading "AT") with RemoveUpToPhrase, skips past it, and then checks what follows: an "OK", a
 * digit or a value. Setter responses compare against the requested value, which the controller
 * must store in their field before reading the getter. Any mismatch or missing data becomes false,
 * empty, NONE or DEFAULT_ADDRESS, never an exception from the getters' own checks.
 */
using DormeTix.CSharp.System;
using DormeTix.Unity.EmbeddedSystem.IO;
using Response_Base = DormeTix.Unity.EmbeddedSystem.Bluetooth.Response;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen
{
    internal class Response : Response_Base
    {
        /// <summary>
        /// "AT+NAME" becomes "+NAME". Null, empty or strings that do not start with "AT" are
        /// returned unchanged.
        /// </summary>
        internal static string RemoveFirstATCommand(string command)
        {
            if (string.IsNullOrEmpty(command) || !command.StartsWith("AT"))
            {
                return command;
            }

            return command.Substring("AT".Length);
        }

        /// <summary>
        /// Removes CR and LF, then drops leading text until target is at the front. Known
        /// connection notifications are skipped whole, a "0x" block as 14 characters, and anything
        /// else one character at a time. For example, "+Connected\r\n+ROLE=1\r\nOK" with target
        /// "+ROLE=" becomes "+ROLE=1OK". An empty result means target was never found.
        /// </summary>
        internal static string RemoveUpToPhrase(string message, string target)
        {
            message = RemoveCarriageReturnAndLineFeed(message);
            while (!string.IsNullOrEmpty(message) && !message.StartsWith(target))
            {
                if (message.StartsWith("+Disconnected"))
                {
                    message = message.Substring("+Disconnected".Length);
                }
                else if (message.StartsWith("+Connecting"))
                {
                    message = message.Substring("+Connecting".Length);
                }
                else if (message.StartsWith("+Connected"))
                {
                    message = message.Substring("+Connected".Length);
                }
                else if (message.StartsWith("0x"))
                {
                    // Fourteen characters cover "0x" plus twelve hex digits. A block that short or
                    // shorter ends the loop with an empty string.
                    message = message.Length > 14 ? message.Substring(14) : string.Empty;
                }
                else
                {
                    message = message.Substring(1);
                }
            }

            return message;
        }
    }

    /// <summary>
    /// Succeeds when the reply holds "+DEFAULT" directly followed by "OK". With CR and LF removed,
    /// "+DEFAULT\r\nOK\r\n" is read as "+DEFAULTOK".
    /// </summary>
    internal class ResetResponse : Response
    {
        internal bool isSucceeded
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand("AT+DEFAULT");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return false;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    // Substring cannot fail here, because RemoveUpToPhrase only returns a
                    // non-empty string that starts with commonResponse. The same holds for every
                    // response class that skips the echo this way.
                    response = response.Substring(commonResponse.Length);
                    if (!response.StartsWith("OK"))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }

    /// <summary>
    /// Same check as the reset reply, but the echo must be "+RESET" followed by "OK".
    /// </summary>
    internal class RebootResponse : Response
    {
        internal bool isSucceeded
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand("AT+RESET");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return false;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    response = response.Substring(commonResponse.Length);
                    if (!response.StartsWith("OK"))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }

    internal class EnterCommandModeResponse : Response
    {
        /// <summary>
        /// There is no echo to skip. The reply only has to contain "OK" after any known
        /// notifications, so "\r\nOK\r\n" passes. Replies shorter than two characters fail.
        /// </summary>
        internal bool isEntered
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                response = RemoveCarriageReturnAndLineFeed(response);
                if (response.Length < 2 || string.IsNullOrEmpty(response = RemoveUpToPhrase(response, "OK")))
                {
                    return false;
                }
                else
                {
                    response = response.Substring(0, "OK".Length);
                    if (response != "OK")
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }

    internal class GetNameResponse : Response
    {
        /// <summary>
        /// Returns everything after "+NAME=" once CR and LF are removed. For example, "+NAME=abc"
        /// gives "abc". A missing echo or a missing "=" gives an empty string.
        /// </summary>
        internal string name
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return string.Empty;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand("AT+NAME");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return string.Empty;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    response = response.Substring(commonResponse.Length);
                    if (!response.StartsWith("="))
                    {
                        return string.Empty;
                    }
                    return response.Substring(1);
                }
            }
        }
    }

    internal class SetNameResponse : Response
    {
        /// <summary>
        /// Set by the controller after the read. The expected echo "+NAME=&lt;name&gt;" is built
        /// from it, and a null or empty name makes isSucceeded false.
        /// </summary>
        internal string name;
        internal bool isSucceeded
        {
            get
            {
                if (string.IsNullOrEmpty(name) || bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand($"AT+NAME={name}");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return false;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    response = response.Substring(commonResponse.Length);
                    if (!response.StartsWith("OK"))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }

    internal class GetAddressResponse : Response
    {
        /// <summary>
        /// Skips "+LADDR" and one separator character, then takes the next 17 characters, which is
        /// six hex pairs with five colons. For example, "+LADDR=12:34:56:78:9A:BC" passes the
        /// length check of 6 + 1 + 17 = 24 and returns "12:34:56:78:9A:BC". Shorter replies give
        /// DEFAULT_ADDRESS.
        /// </summary>
        internal string address
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return Bluetooth.Module.DEFAULT_ADDRESS;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand("AT+LADDR");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return Bluetooth.Module.DEFAULT_ADDRESS;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    if (response.Length < commonResponse.Length + 1 + 17)
                    {
                        return Bluetooth.Module.DEFAULT_ADDRESS;
                    }
                    response = response.Substring(commonResponse.Length + 1, 17);
                }

                return response;
            }
        }
    }

    internal class GetBaudrateResponse : Response
    {
        /// <summary>
        /// Reads the single digit after "+BAUD" and one separator. For example, "+BAUD=8" has 7
        /// characters, which meets the minimum of 5 + 2, and the digit "8" maps to 115200. An
        /// unknown digit gives NONE.
        /// </summary>
        internal Baudrate baudrate
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return Baudrate.NONE;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand("AT+BAUD");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return Baudrate.NONE;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    if (response.Length < commonResponse.Length + 2)
                    {
                        return Baudrate.NONE;
                    }
                    response = response.Substring(commonResponse.Length + 1, 1);

                    switch (response)
                    {
                        case "4":
                            return Baudrate._9600;

                        case "5":
                            return Baudrate._19200;

                        case "7":
                            return Baudrate._57600;

                        case "8":
                            return Baudrate._115200;

                        default:
                            return Baudrate.NONE;
                    }
                }
            }
        }
    }

    internal class SetBaudrateResponse : Response
    {
        /// <summary>
        /// The requested rate, set by the controller. NONE makes isSucceeded false before any
        /// parsing.
        /// </summary>
        internal Baudrate baudrate;
        internal bool isSucceeded
        {
            get
            {
                if (baudrate == Baudrate.NONE || bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                // The expected reply is "+BAUD=" followed by the digit for the requested rate,
                // then "OK". For 57600, "+BAUD=7\r\nOK" becomes "+BAUD=7OK". After the echo, "7OK"
                // starts with "7", and the rest starts with "OK".
                string commonResponse = RemoveFirstATCommand("AT+BAUD=");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return false;
                }
                else
                {
                    string baudrateString = string.Empty;
                    switch (baudrate)
                    {
                        case Baudrate._9600:
                            baudrateString = "4";
                            break;

                        case Baudrate._19200:
                            baudrateString = "5";
                            break;

                        case Baudrate._57600:
                            baudrateString = "7";
                            break;

                        case Baudrate._115200:
                            baudrateString = "8";
                            break;

                        default:
                            return false;
                    }

                    response = response.Substring(commonResponse.Length);
                    if (!response.StartsWith(baudrateString))
                    {
                        return false;
                    }

                    response = RemoveCarriageReturnAndLineFeed(response);
                    response = response.Substring(1);
                    if (!response.StartsWith("OK"))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }

    internal class GetModeResponse : Response
    {
        /// <summary>
        /// Reads the one character after "+ROLE=": "0" is SLAVE, "1" is MASTER, and anything else
        /// or nothing at all is NONE.
        /// </summary>
        internal ModuleMode mode
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return ModuleMode.NONE;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand("AT+ROLE=");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return ModuleMode.NONE;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    if (response.Length < commonResponse.Length + 1)
                    {
                        return ModuleMode.NONE;
                    }
                    response = response.Substring(commonResponse.Length, 1);
                    switch (response)
                    {
                        case "0":
                            return ModuleMode.SLAVE;

                        case "1":
                            return ModuleMode.MASTER;

                        default:
                            return ModuleMode.NONE;
                    }
                }
            }
        }
    }

    internal class SetModeResponse : Response
    {
        /// <summary>
        /// Starts as NONE so that isSucceeded stays false unless the controller records the mode it
        /// asked for.
        /// </summary>
        internal ModuleMode mode = ModuleMode.NONE;
        internal bool isSucceeded
        {
            get
            {
                if (mode == ModuleMode.NONE || bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                // The echo is built from the enum's numeric value, so "+ROLE=1" only matches when
                // (int)mode is 1.
                string commonResponse = RemoveFirstATCommand($"AT+ROLE={(int)mode}");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return false;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    response = response.Substring(commonResponse.Length);
                    if (!response.StartsWith("OK"))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }

    internal class GetAutoConnectModeResponse : Response
    {
        /// <summary>
        /// True only when the value after "+AUTOCONN=" starts with "1". A missing or unparsable
        /// reply therefore reads as disabled.
        /// </summary>
        internal bool isEnabled
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand("AT+AUTOCONN=");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return false;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    response = response.Substring(commonResponse.Length);

                    return response.StartsWith("1");
                }
            }
        }
    }

    internal class SetAutoConnectModeResponse : Response
    {
        /// <summary>
        /// Defaults to false, so unless the controller sets it, the expected echo is "+AUTOCONN=0"
        /// followed by "OK".
        /// </summary>
        internal bool isEnabled;
        internal bool isSucceeded
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand($"AT+AUTOCONN={(isEnabled ? 1 : 0)}");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return false;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    response = response.Substring(commonResponse.Length);
                    if (!response.StartsWith("OK"))
                    {
                        return false;
                    }
                }

                return true;
            }
        }
    }

    internal class GetAutoSearchModeResponse : Response
    {
        /// <summary>
        /// Like auto-connect: true only for a value starting with "1" after "+AUTOINQ=", and false
        /// for any missing or unrecognised reply.
        /// </summary>
        internal bool isEnabled
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return false;
                }

                string response = GetString(bytes);
                string commonResponse = RemoveFirstATCommand("AT+AUTOINQ=");

                if (string.IsNullOrEmpty(response = RemoveUpToPhrase(response, commonResponse)))
                {
                    return false;
                }
                else
                {
                    response = RemoveCarriageReturnAndLineFeed(response);
                    response = response.Substring(commonResponse.Length);

                    return response.StartsWith("1");
                }
            }
        }
    }
}
