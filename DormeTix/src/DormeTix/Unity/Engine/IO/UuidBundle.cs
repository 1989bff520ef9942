/*
 * Serializable set of service, RX and TX UUID strings; Bluetooth turns each into JSON with
 * JsonUtility, which includes these private fields because they carry SerializeField.
 */
using System;
using UnityEngine;

namespace DormeTix.Unity.Engine.IO
{
    [Serializable]
    public class UuidBundle
    {
        public static readonly string UUID_DEFAULT_SERVICE = "0000FFE0-0000-1000-8000-00805f9b34fb";
        public static readonly string UUID_DEFAULT_RX = "0000FFE1-0000-1000-8000-00805f9b34fb";
        public static readonly string UUID_DEFAULT_TX = "0000FFE1-0000-1000-8000-00805f9b34fb";

        [SerializeField] private string _service = UUID_DEFAULT_SERVICE;
        [SerializeField] private string _rx = UUID_DEFAULT_RX;
        [SerializeField] private string _tx = UUID_DEFAULT_TX;
    }
}
