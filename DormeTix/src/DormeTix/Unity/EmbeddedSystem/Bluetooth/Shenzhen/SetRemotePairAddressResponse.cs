/*
 * Reports success whenever text remains after RemoveUpToPhrase searches the decoded reply for the
 * command phrase; unlike the other checks, it never looks for "OK".
 */
using DormeTix.CSharp.System;
using DormeTix.Unity.EmbeddedSystem.IO;
using DormeTix.Unity.EmbeddedSystem.Bluetooth;

using UnityEngine;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen
{
    internal class SetRemotePairAddressResponse : Response
    {
        internal bool isSucceeded
        {
            get
            {
                return !string.IsNullOrEmpty(RemoveUpToPhrase(GetString(bytes), RemoveFirstATCommand("AT+CONA")));
            }
        }
    }
}
