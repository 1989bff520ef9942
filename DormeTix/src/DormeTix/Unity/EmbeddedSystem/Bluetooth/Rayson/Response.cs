/*
 * Parses the Rayson module's AT replies, which repeat the command before the result. For example,
 * a name query answers with ATN?, then the name, then OK. The base Response drops one leading
 * line-feed byte on assignment and provides RemoveUpToPhrase to cut everything before the echo.
 * Each subclass then removes the echo and checks the OK or value after it. Set replies need the
 * controller to copy in the requested value first, because the echo they look for contains it.
 */
using System.Linq;

using DormeTix.CSharp.System;
using DormeTix.Unity.EmbeddedSystem.IO;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Rayson
{
    internal class Response : DormeTix.Unity.EmbeddedSystem.Bluetooth.Response
    {
        private byte[] _bytes;
        /// <summary>
        /// Every assignment passes through RemoveFirstCarriageReturn, so parsers never see a
        /// leading byte 10. Only one such byte is removed.
        /// </summary>
        public override byte[] bytes
        {
            get { return _bytes; }
            set 
            {
                _bytes = value;
                _bytes = RemoveFirstCarriageReturn(_bytes);
            }
        }

        internal static bool IsFirstCarriageReturn(byte[] bytes)
        {
            // Byte 10 is the ASCII line feed. Null or empty input counts as not starting with it.
            return !bytes.IsNullOrEmpty() && bytes[0] == 10;
        }

        internal static byte[] RemoveFirstCarriageReturn(byte[] bytes)
        {
            if (!IsFirstCarriageReturn(bytes)) { return bytes; }

            // Returns a new array one byte shorter; otherwise the same array comes back.
            return bytes.Skip(1).ToArray();
        }

        /// <summary>
        /// Example: with target ATL? and message 'xxATL?5OK', two characters are dropped, giving
        /// 'ATL?5OK'. If the target never appears, the loop runs down to an empty string, which
        /// every caller reads as failure.
        /// </summary>
        internal static string RemoveUpToPhrase(string message, string target)
        {
            message = RemoveCarriageReturnAndLineFeed(message);
            while (!string.IsNullOrEmpty(message) && !message.StartsWith(target)) //못찾았는데 마지막문자가 아닌경우
            {
                message = message.Substring(1); //마지막 문자 까지만 한글자씩 제거
            }

            return message;
        }
    }

    internal class ResetResponse : Response
    {
        internal bool isSucceeded
        {
            get
            {
                if (bytes.IsNullOrEmpty()) //초기화에 실패했을경우? or 명령에 실패했을 경우?
                {
                    return false;
                }

                string message = GetString(bytes);
                string target = "ATZ0";

                // Unlike the other replies, ATZ0 must be at the very start; no leading text is
                // skipped.
                if (!message.StartsWith(target))
                {
                    return false;
                }

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring(target.Length);

                // The rest must be exactly OK and trailing text fails, whereas the set replies
                // only need it to start with OK.
                return message == "OK";
            }
        }
    }
    
    internal class EnterCommandModeResponse : Response
    {
        internal bool isEntered
        {
            get
            {
                if (bytes.IsNullOrEmpty()) //명령어모드 진입에 실패했을 경우?
                {
                    return false;
                }

                string message = GetString(bytes);
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, "AT"))) { return false; } //만약 문자열을 못찾았다면?

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring("AT".Length);//AT 제거

                // ERROR still counts as entered, so only a missing or different answer fails.
                return message == "OK" || message == "ERROR";
            }
        }
    }

    internal class GetNameResponse : Response
    {
        internal string name
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return string.Empty;
                }

                string message = GetString(bytes);
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, "ATN?"))) { return string.Empty; } //만약 문자열을 못찾았다면?

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring("ATN?".Length); //AT 제거
                if (!message.EndsWith("OK")) { return string.Empty; } //처음과 마지막이 맞는지?

                // Example: 'ATN?ABCOK' leaves 'ABCOK' after the echo and yields 'ABC'.
                return message.Substring(0, message.Length - "OK".Length);
            }
        }
    }

    internal class SetNameResponse : Response
    {
        internal string name;
        internal bool isSucceeded
        {
            get
            {
                if (string.IsNullOrEmpty(name) || bytes.IsNullOrEmpty()) //설정에 실패했을경우? or 명령에 실패했을 경우?
                {
                    return false;
                }

                string message = GetString(bytes);

                // The echo includes the requested name, so a reply for a different name is
                // rejected.
                string command = $"ATN={name}";
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, command))) { return false; }

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring(command.Length);

                // Text after OK is allowed.
                return message.StartsWith("OK");
            }
        }
    }

    internal class DisablePinCodeResponse : Response
    {
        internal bool isSucceeded
        {
            get
            {
                if (bytes.IsNullOrEmpty()) //설정에 실패했을경우? or 명령에 실패했을 경우?
                {
                    return false;
                }

                string message = GetString(bytes);

                // The reply must contain this echo followed by OK.
                string command = "ATP0";
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, command))) { return false; }

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring(command.Length);

                return message.StartsWith("OK");
            }
        }
    }

    internal class GetAddressResponse : Response
    {
        internal string address
        {
            get
            {
                // An empty reply, a missing echo or a missing OK all give Module.DEFAULT_ADDRESS.
                if (bytes.IsNullOrEmpty())
                {
                    return Module.DEFAULT_ADDRESS;
                }

                string message = GetString(bytes);
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, "ATB?"))) { return Module.DEFAULT_ADDRESS; } //만약 문자열을 못찾았다면?

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring("ATB?".Length); //AT 제거
                if (!message.EndsWith("OK")) { return Module.DEFAULT_ADDRESS; } //처음과 마지막이 맞는지?

                return HaxToAddressString(message.Substring(0, message.Length - "OK".Length).Replace("-", "")); //ok를 제외하고 해당주소에서 - 를 제거 
            }
        }
    }

    internal class GetBaudrateResponse : Response
    {
        internal Baudrate baudrate
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return Baudrate.NONE;
                }

                string message = GetString(bytes);
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, "ATL?"))) { return Baudrate.NONE; } //만약 문자열을 못찾았다면?

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring("ATL?".Length); //AT 제거
                if (!message.EndsWith("OK")) { return Baudrate.NONE; } //처음과 마지막이 맞는지?

                // Only the first character after the echo is used. For example, 'ATL?5OK' gives
                // '5' and then _115200, while a bare OK gives 'O' and then NONE.
                message = message.Substring(0, 1);

                switch (message)
                {
                    case "1":
                        {
                            return Baudrate._9600;
                        }
                    case "2":
                        {
                            return Baudrate._19200;
                        }
                    case "4":
                        {
                            return Baudrate._57600;
                        }
                    case "5":
                        {
                            return Baudrate._115200;
                        }
                }
               

                return Baudrate.NONE;
            }
        }
    }

    internal class SetBaudrateResponse : Response
    {
        internal Baudrate baudrate;
        internal bool isSucceeded
        {
            get
            {
                if (baudrate == Baudrate.NONE || bytes.IsNullOrEmpty()) //보드레이트를 잘못설정한경우? or 성공적으로 설정되지 않았다면?
                {
                    return false;
                }

                string message = GetString(bytes);

                string command;
                // These digits match the ones GetBaudrateResponse decodes, so a rate written here
                // reads back as the same rate.
                switch (baudrate)
                {
                    case Baudrate._9600:
                        {
                            command = "ATL1";
                            break;
                        }
                    case Baudrate._19200:
                        {
                            command = "ATL2";
                            break;
                        }
                    case Baudrate._57600:
                        {
                            command = "ATL4";
                            break;
                        }
                    case Baudrate._115200:
                        {
                            command = "ATL5";
                            break;
                        }
                    default:
                        {
                            return false;
                        }
                }

                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, command))) { return false; }

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring(command.Length);

                // Only the start must be OK; anything after it is ignored.
                return message.StartsWith("OK");
            }
        }
    }

    
    internal class GetModeResponse : Response
    {
        internal ModuleMode mode
        {
            get
            {
                if (bytes.IsNullOrEmpty())
                {
                    return ModuleMode.NONE;
                }

                string message = GetString(bytes);
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, "ATR?"))) { return ModuleMode.NONE; } //만약 문자열을 못찾았다면?

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring("ATR?".Length); //AT 제거
                if (!message.EndsWith("OK")) { return ModuleMode.NONE; } //처음과 마지막이 맞는지?

                // 0 means master and 1 means slave. Anything else gives NONE.
                message = message.Substring(0, 1);

                switch (message)
                {
                    case "0":
                        {
                            return ModuleMode.MASTER;
                        }
                    case "1":
                        {
                            return ModuleMode.SLAVE;
                        }
                }


                return ModuleMode.NONE;
            }
        }
    }

    internal class SetModeResponse : Response
    {
        /// <summary>
        /// Starts as NONE, so isSucceeded stays false until the controller assigns the requested
        /// mode.
        /// </summary>
        internal ModuleMode mode = ModuleMode.NONE;
        internal bool isSucceeded
        {
            get
            {
                if (mode == ModuleMode.NONE || bytes.IsNullOrEmpty()) //설정에 실패했을경우? or 설정모드를 잘못했을 경우
                {
                    return false;
                }

                string message = GetString(bytes);

                string command;
                // The expected echo mirrors GetModeResponse: ATR0 for master, ATR1 for slave.
                switch (mode)
                {
                    case ModuleMode.MASTER:
                        {
                            command = "ATR0";
                            break;
                        }
                    case ModuleMode.SLAVE:
                        {
                            command = "ATR1";
                            break;
                        }
                    default:
                        {
                            return false;
                        }
                }

                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, command))) { return false; }

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring(command.Length);

                return message.StartsWith("OK");
            }
        }
    }

    internal class SetAutoConnectModeResponse : Response
    {
        /// <summary>
        /// Defaults to false, which expects the ATO1 echo. The controller sets it before reading
        /// isSucceeded.
        /// </summary>
        internal bool isEnabled;
        internal bool isSucceeded
        {
            get
            {
                if (bytes.IsNullOrEmpty()) //설정에 실패했을경우? or 명령에 실패했을 경우?
                {
                    return false;
                }

                string message = GetString(bytes);

                string command = isEnabled ? "ATO0" : "ATO1";
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, command))) { return false; }

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring(command.Length);

                return message.StartsWith("OK");
            }
        }
    }

    internal class ClearPairAddressResponse : Response
    {
        internal bool isSucceeded
        {
            get
            {
                if (bytes.IsNullOrEmpty()) //초기화에 실패했을경우? or 명령에 실패했을 경우?
                {
                    return false;
                }

                string message = GetString(bytes);

                // The reply must contain this echo followed by OK.
                string command = "ATD0";
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, command))) { return false; }

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring(command.Length);

                return message.StartsWith("OK");
            }
        }
    }

    internal class SetPairAddressResponse : Response
    {
        /// <summary>
        /// Must be set by the controller. A null or empty value fails before any parsing.
        /// </summary>
        internal string address;
        internal bool isSucceeded
        {
            get
            {
                if (string.IsNullOrEmpty(address) || base.bytes.IsNullOrEmpty()) //설정에 실패했을경우? or 명령에 실패했을 경우?
                {
                    return false;
                }

                string message = GetString(bytes);

                // Colons are removed so the echo matches the form the request sent.
                string command = $"ATD={address.Replace(":", "")}";
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, command)))
                {
                    return false;
                }

                message = RemoveCarriageReturnAndLineFeed(message);
                message = message.Substring(command.Length);

                return message.StartsWith("OK");
            }
        }
    }
}
