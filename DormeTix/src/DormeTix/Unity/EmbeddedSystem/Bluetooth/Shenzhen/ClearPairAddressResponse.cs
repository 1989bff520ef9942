/*
 * Decides whether the module accepted the clear command. The reply bytes must be non-empty,
 * RemoveUpToPhrase must leave text when given the command phrase, and "OK" must follow that phrase
 * once line breaks are removed.
 */
using DormeTix.CSharp.System;
using DormeTix.Unity.EmbeddedSystem.IO;
using DormeTix.Unity.EmbeddedSystem.Bluetooth;

using UnityEngine;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen
{
    internal class ClearPairAddressResponse : Response
    {
        internal bool isSucceeded
        {
            get
            {
                if (bytes.IsNullOrEmpty()) //제거에 실패했을경우? or 명령에 실패했을 경우?
                {
                    return false;
                }

                string message = GetString(bytes);

                // The phrase searched for must be built from the same literal the request sent, or
                // no reply will ever count as a success.
                string command = RemoveFirstATCommand("AT+CLEAR");
                if (string.IsNullOrEmpty(message = RemoveUpToPhrase(message, command)))
                {
                    return false;
                }

                message = RemoveCarriageReturnAndLineFeed(message);
                // Drops the first command.Length characters, which are meant to cover the phrase
                // itself, so the final test sees only what follows it.
                message = message.Substring(command.Length);

                return message.StartsWith("OK");
            }
        }
    }
}
