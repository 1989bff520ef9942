/*
 * Wraps one System.IO.Ports.SerialPort at a time for subclasses that exchange Request and Response
 * objects with a device. Open builds the port with 8 data bits, no parity, one stop bit, no
 * handshake, and DTR and RTS on. It also remembers the name and baud rate so the parameterless
 * Open can reopen it later. Baud rate and read timeout changes are stored and, while a port is
 * open, pushed straight to it. Subclasses call Send to write a request's bytes and Read to turn
 * the next reply into a TResponse, reading either a fixed byte count or whatever arrives within
 * the read timeout. Failures are logged through Unity's Debug.Log and reported as false or null
 * rather than thrown.
 */
using DormeTix.CSharp.System;
using DormeTix.CSharp.System.Collections.Generic;
using System;
using System.Collections.Generic;
using System.IO.Ports;
using UnityEngine;

namespace DormeTix.Unity.EmbeddedSystem.IO
{
    public abstract class SimpleSerialPort
    {
        private SerialPort _openPort;
        private string _portName;
        private Baudrate _baudrate = Baudrate._115200;
        /// <summary>
        /// In milliseconds and copied into each new port; ReadAll also uses the port's read timeout
        /// as its overall time limit.
        /// </summary>
        private int _readTimeout = 300, _writeTimeout = 200;

        public string portName
        {
            get { return this._portName; }
        }

        public Baudrate baudrate
        {
            get { return this._baudrate; }
            // The open port is updated only when Compare.SetStruct returns true and a port is
            // open; otherwise the stored value takes effect at the next Open.
            set { if (!Compare.SetStruct(ref this._baudrate, value)) return; if (this.IsOpen()) this._openPort.BaudRate = (int)value; }
        }

        public int readTimeout
        {
            set { if (!Compare.SetStruct(ref this._readTimeout, value)) return; if (this.IsOpen()) this._openPort.ReadTimeout = value; }
        }

        public virtual bool Open()
        {
            // Before any name has been stored, portName is null and this returns false.
            return this.Open(this.portName, this.baudrate);
        }

        public virtual bool Open(string portName, Baudrate baudrate)
        {
            return this.Open(portName, (int)baudrate);
        }

        public virtual bool Open(string portName, int baudrate)
        {
            if (string.IsNullOrEmpty(portName) || baudrate <= 0)
                return false;

            // An open port is closed first; if that close fails, the old port stays in use and
            // this Open gives up.
            if (this.IsOpen() && !this.Close())
                return false;

            SerialPort port = null;
            try
            {
                // Name and rate are stored before the port is built, so they are kept even when
                // opening throws, and a later Open() retries them.
                this._portName = portName;
                // The cast keeps any int, so a rate with no named Baudrate value is stored as its
                // plain number.
                this._baudrate = (Baudrate)baudrate;

                port = new SerialPort(portName, baudrate, Parity.None, 8, StopBits.One)
                {
                    Handshake = Handshake.None,
                    DtrEnable = true,
                    RtsEnable = true,
                    ReadTimeout = this._readTimeout,
                    WriteTimeout = this._writeTimeout
                };

                port.Open();
                // Handlers are attached only after Open succeeds, so a port that failed to open
                // never has them.
                port.PinChanged += this.PinChanged;
                port.ErrorReceived += this.Error;

                this._openPort = port;
                return true;
            }
            catch (Exception e)
            {
                this._openPort = null;
                Debug.Log(e.StackTrace);
            }
            return false;
        }

        public virtual bool Close()
        {
            if (this._openPort == null)
                return false;

            try
            {
                this._openPort.PinChanged -= this.PinChanged;
                this._openPort.ErrorReceived -= this.Error;
                if (this._openPort.IsOpen)
                    this._openPort.Close();
            }
            catch (Exception e)
            {
                Debug.Log(e.StackTrace);
                // On failure _openPort is kept, so IsOpen can stay true and a later Open returns
                // false at its Close check.
                return false;
            }
            this._openPort = null;
            return true;
        }

        public virtual bool IsOpen()
        {
            return this._openPort != null && this._openPort.IsOpen;
        }

        public void DiscardInBuffer()
        {
            if (!this.IsOpen())
                return;

            this._openPort.DiscardInBuffer();
        }

        protected virtual void PinChanged(object sender, SerialPinChangedEventArgs e)
        {
            Debug.Log(e.EventType.ToString());
        }

        protected virtual void Error(object sender, SerialErrorReceivedEventArgs e)
        {
            Debug.Log(e.EventType.ToString());
        }

        protected virtual void Send(Request request)
        {
            if (!this.IsOpen())
                return;

            byte[] datas = request.bytes;
            if (datas.IsNullOrEmpty())
                return;

            // Write errors, including timeouts, are only logged, so callers get no signal that the
            // request was not sent.
            try
            {
                this._openPort.Write(datas, 0, datas.Length);
            }
            catch (TimeoutException e)
            {
                Debug.Log(e.StackTrace);
            }
            catch (Exception e)
            {
                Debug.Log(e.StackTrace);
            }
        }

        protected TResponse Read<TResponse>(int length = 0) where TResponse : Response, new()
        {
            // A zero or negative length reads whatever arrives; only a null result yields null,
            // while an empty array still produces a response with zero bytes.
            byte[] bytes = this.ReadNext(length);
            if (bytes != null)
                return new TResponse
                {
                    bytes = bytes
                };
            return null;
        }

        protected byte[] ReadNext(int length)
        {
            if (this._openPort == null || !this._openPort.IsOpen)
                return null;

            if (length > 0)
                return ReadRange(length);
            return ReadAll();
        }

        protected byte[] ReadAll() // ReadByte() 방식
        {
            List<byte> list = new List<byte>();

            DateTime startTime = DateTime.Now;
            int timeout = this._openPort.ReadTimeout;
            try
            {
                // Stops at a -1 from ReadByte, at a read timeout, or once the time since startTime
                // exceeds the port's ReadTimeout; with 300 ms, a device that keeps sending is cut
                // off after about 300 ms of reading.
                while (true)
                {
                    int b = this._openPort.ReadByte();
                    if (b == -1)
                        break;
                    list.Add((byte)b);
                    if ((DateTime.Now - startTime).TotalMilliseconds > timeout)
                        break;
                }
            }
            catch (TimeoutException e)
            {
                // Bytes gathered before the timeout are returned; with none, the exception is
                // logged and an empty array is returned below.
                if (list.Count > 0)
                    return list.ToArray();
                Debug.Log(e.StackTrace);
            }
            catch (Exception e)
            {
                Debug.Log(e.StackTrace);
                return null;
            }

            return list.ToArray();
        }

        protected byte[] ReadRange(int length) // Read() 방식
        {
            byte[] datas = new byte[length];
            int offset = 0;
            try
            {
                // Read may return fewer bytes than asked, so this loops until the buffer is full;
                // for length 8, reads of 5 and then 3 finish it.
                while (offset < length)
                {
                    offset += this._openPort.Read(datas, offset, length - offset);
                }
                return datas;
            }
            catch (TimeoutException e)
            {
                // A timeout discards a partial buffer: if 5 of 8 bytes arrived, null is returned
                // and those 5 are no longer in the port's input.
                Debug.Log(e.StackTrace);
                return null;
            }
            catch (Exception e)
            {
                Debug.Log(e.StackTrace);
                return null;
            }
        }
    }
}
