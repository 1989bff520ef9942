/*
 * Drives a serially attached Bluetooth module with text AT commands. Each single-command method
 * follows the same steps: check that the port is open, discard pending input, send one request
 * object, read the matching typed response, and turn it into a value, with false, empty or NONE as
 * the fallback. The composite operations (reading or writing module information, factory reset,
 * pairing, unpairing) chain these commands. They enter command mode first and usually reboot last.
 * They fold results into one flag with &=, so every later step still runs after a failure, which
 * is only logged. Slow commands raise the shared readTimeout for a single read and then set it to
 * 300 ms.
 */
namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen
{
    using DormeTix.Unity.EmbeddedSystem.IO;
    using UnityEngine;

    public class Controller : DormeTix.Unity.EmbeddedSystem.Bluetooth.Controller
    {
        public override ModuleType type => ModuleType.SHENZHEN;

        /// <summary>
        /// Returns null only when the port is closed. Otherwise it returns a Module whose fields
        /// are filled while isSucceeded is still true. Because &amp;= never resets the flag, a
        /// failed name read also stops the address and baudrate from being stored, even if those
        /// reads worked.
        /// </summary>
        public override Module GetModuleInformation()
        {
            bool isSucceeded = true;
            if (!IsOpen())
            {
                return null;
            }

            Module module = new Module(type);

            isSucceeded &= EnterCommandMode();
            if (!isSucceeded)
            {
                Debug.Log("모듈 명령어 모드 진입 실패");
            }

            string name = GetName();
            // The name counts as failed when the reply is missing, is not recognised, or has
            // nothing after "=".
            isSucceeded &= !string.IsNullOrEmpty(name);
            if (isSucceeded)
            {
                module.name = name;
            }
            else
            {
                Debug.Log("이름 가져오기 실패");
            }

            string address = GetAddress();
            isSucceeded &= !string.IsNullOrEmpty(address);
            if (isSucceeded)
            {
                module.address = address;
            }
            else
            {
                Debug.Log("MAC 주소 가져오기 실패");
            }

            Baudrate baudrate = GetBaudrate();
            // The baudrate is stored only if every earlier step succeeded and the value was
            // recognised. Its own failure does not change isSucceeded, which nothing reads after
            // this point.
            if (isSucceeded && baudrate != Baudrate.NONE)
            {
                module.baudrate = baudrate;
            }
            else
            {
                Debug.Log("통신 속도 가져오기 실패");
            }

            // The reboot is attempted even after failures, and its result is only logged and does
            // not change the returned module.
            if (!Reboot())
            {
                Debug.Log("모듈 재부팅 응답 없음");
            }

            return module;
        }

        /// <summary>
        /// Writes only the name and the baudrate; module.address is never sent. Every step is
        /// attempted even after an earlier one fails. The result is false if command mode, the name
        /// or the baudrate failed, and the reboot outcome is not part of it.
        /// </summary>
        public override bool SetModuleInformation(Module module)
        {
            bool isSucceeded = true;
            if (module == null || !IsOpen())
            {
                return false;
            }

            isSucceeded &= EnterCommandMode();
            if (!isSucceeded)
            {
                Debug.Log("모듈 명령어 모드 진입 실패");
            }

            // SetName returns false for a null or empty name, so a module with no name always
            // makes this method return false.
            isSucceeded &= SetName(module.name);
            if (!isSucceeded)
            {
                Debug.Log("이름 저장 실패");
            }

            // A baudrate of NONE is rejected by SetBaudrate and counts as a failure.
            isSucceeded &= SetBaudrate(module.baudrate);
            if (!isSucceeded)
            {
                Debug.Log("통신 속도 저장 실패");
            }

            if (!Reboot())
            {
                Debug.Log("모듈 재부팅 응답 없음");
            }

            return isSucceeded;
        }

        /// <summary>
        /// The non-short-circuit &amp; runs all three calls in order even when one fails. Unpair
        /// ends with a reboot, so command mode has to be entered again before the AT+DEFAULT reset
        /// is sent.
        /// </summary>
        public override bool FactoryReset()
        {
            if (!IsOpen())
            {
                return false;
            }

            bool isSucceeded = Unpair() & EnterCommandMode() & Reset();
            if (!isSucceeded)
            {
                Debug.Log("모듈 초기화 실패");
            }

            return isSucceeded;
        }

        /// <summary>
        /// With isMaster true, this module becomes master and is set to auto-connect to
        /// module.address. Otherwise it becomes slave and takes module.baudrate. The role is read
        /// once here. If that read fails (NONE), the master branch switches the role, and the slave
        /// branch skips its demotion steps.
        /// </summary>
        public override bool Pair(Module module, bool isMaster)
        {
            if (module == null || !IsOpen())
            {
                return false;
            }

            bool isSucceeded = true;
            if (!(isSucceeded &= EnterCommandMode()))
            {
                Debug.Log("모듈 명령어 모드 진입 실패");
            }

            ModuleMode mode = GetMode();
            if (isMaster)
            {
                Debug.Log(module.address);
                // A module that is already master only has its old pairing address cleared. Any
                // other module is switched to the master role instead, which leaves the pairing
                // address as it was.
                if (mode == ModuleMode.MASTER)
                {
                    if (!(isSucceeded &= ClearPairAddress()))
                    {
                        Debug.Log("모듈 페어링 주소 지우기 실패");
                    }
                }
                else if (!(isSucceeded &= SetMode(ModuleMode.MASTER)))
                {
                    Debug.Log("모듈 모드 변경 실패");
                }

                if (!Reboot())
                {
                    Debug.Log("모듈 재부팅 응답 없음");
                }

                // The reboot comes between the role step and the connection settings, so command
                // mode is entered again here before auto-connect and the remote address are sent.
                if (!(isSucceeded &= EnterCommandMode()))
                {
                    Debug.Log("모듈 명령어 모드 진입 실패");
                }

                if (!(isSucceeded &= SetAutoConnectMode(true)))
                {
                    Debug.Log("모듈 자동 연결 설정 실패");
                }
                // This request uses the longest read timeout (3000 ms). A null or empty
                // module.address produces a request with no command bytes.
                if (!(isSucceeded &= SetRemotePairAddress(module.address)))
                {
                    Debug.Log("모듈 페어링 주소 설정 실패");
                }
            }
            else
            {
                Baudrate baudrate = GetBaudrate();
                // The baudrate is written only when it differs from the value read back. A failed
                // read gives NONE, which differs from any real rate and so forces a write. If
                // module.baudrate is NONE and the module reports a real rate, SetBaudrate rejects
                // it and the pairing fails.
                if (module.baudrate != baudrate)
                {
                    if (!(isSucceeded &= SetBaudrate(module.baudrate)))
                    {
                        Debug.Log("통신 속도 저장 실패");
                    }
                }

                // Only a module reported as master is demoted. Auto-connect is turned off and the
                // pairing address cleared before the role is switched to slave.
                if (mode == ModuleMode.MASTER)
                {
                    if (!(isSucceeded &= SetAutoConnectMode(false)))
                    {
                        Debug.Log("모듈 자동 연결 설정 실패");
                    }
                    if (!(isSucceeded &= ClearPairAddress()))
                    {
                        Debug.Log("모듈 페어링 주소 지우기 실패");
                    }
                    if (!(isSucceeded &= SetMode(ModuleMode.SLAVE)))
                    {
                        Debug.Log("모듈 모드 변경 실패");
                    }
                }

                if (!Reboot())
                {
                    Debug.Log("모듈 재부팅 응답 없음");
                }
            }

            return isSucceeded;
        }

        /// <summary>
        /// A module reported as slave, or whose role cannot be read, only gets a reboot.
        /// Auto-connect and auto-search are each queried first and disabled only when they read as
        /// enabled. A failed query reads as disabled, so that setting is then left untouched.
        /// </summary>
        public override bool Unpair()
        {
            if (!IsOpen())
            {
                return false;
            }

            bool isSucceeded = true;
            if (!(isSucceeded &= EnterCommandMode()))
            {
                Debug.Log("모듈 명령어 모드 진입 실패");
            }

            if (GetMode() == ModuleMode.MASTER)
            {
                if (!(isSucceeded &= ClearPairAddress()))
                {
                    Debug.Log("모듈 페어링 주소 지우기 실패");
                }
                if (GetAutoConnectMode())
                {
                    if (!(isSucceeded &= SetAutoConnectMode(false)))
                    {
                        Debug.Log("모듈 자동 연결 설정 실패");
                    }
                }
                if (GetAutoSearchMode())
                {
                    if (!(isSucceeded &= SetAutoSearchMode(false)))
                    {
                        Debug.Log("모듈 자동 검색 설정 실패");
                    }
                }
                if (!(isSucceeded &= SetMode(ModuleMode.SLAVE)))
                {
                    Debug.Log("모듈 모드 변경 실패");
                }
            }

            if (!Reboot())
            {
                Debug.Log("모듈 재부팅 실패");
            }

            return isSucceeded;
        }

        /// <summary>
        /// Sends the bare "AT" command. It succeeds only when an "OK" can be found in the reply.
        /// </summary>
        public override bool EnterCommandMode()
        {
            if (!IsOpen())
            {
                return false;
            }

            // Pending input is dropped before sending, so leftover bytes from an earlier reply are
            // not parsed as the answer to this command. Every command method in this class does
            // the same.
            DiscardInBuffer();

            Send(new EnterCommandModeRequest());
            EnterCommandModeResponse response = Read<EnterCommandModeResponse>();

            return response != null && response.isEntered;
        }

        public override bool Reset()
        {
            if (!IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            // The timeout is raised to 1000 ms for this read only. Afterwards it is set to the
            // fixed value 300, not to whatever it was before the call.
            readTimeout = 1000;
            Send(new ResetRequest());
            ResetResponse response = Read<ResetResponse>();
            readTimeout = 300;

            return response != null && response.isSucceeded;
        }

        public override bool Reboot()
        {
            if (!IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            // The reboot reply also gets a 1000 ms read window, and the timeout is then set to 300
            // ms.
            readTimeout = 1000;
            Send(new RebootRequest());
            RebootResponse response = Read<RebootResponse>();
            readTimeout = 300;

            return response != null && response.isSucceeded;
        }

        public override string GetName()
        {
            if (!IsOpen())
            {
                return string.Empty;
            }

            DiscardInBuffer();

            Send(new GetNameRequest());
            GetNameResponse response = Read<GetNameResponse>();

            // Returns empty both when there is no reply and when GetNameResponse cannot parse one.
            return response != null ? response.name : string.Empty;
        }

        public override bool SetName(string name)
        {
            if (string.IsNullOrEmpty(name) || !IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            Send(new SetNameRequest(name));
            SetNameResponse response = Read<SetNameResponse>();

            if (response == null)
            {
                return false;
            }

            // The requested name must be copied into the response before isSucceeded is read,
            // because the expected echo "+NAME=<name>" is built from it. Without this the check
            // always fails. SetBaudrate, SetMode, SetAutoConnectMode and SetAutoSearchMode follow
            // the same pattern.
            response.name = name;

            return response.isSucceeded;
        }

        public override string GetAddress()
        {
            if (!IsOpen())
            {
                return string.Empty;
            }

            DiscardInBuffer();

            Send(new GetAddressRequest());
            GetAddressResponse response = Read<GetAddressResponse>();

            // An empty string comes back only when there is no response. An unparsable reply gives
            // DEFAULT_ADDRESS through GetAddressResponse instead.
            return response != null ? response.address : string.Empty;
        }

        public override Baudrate GetBaudrate()
        {
            if (!IsOpen())
            {
                return Baudrate.NONE;
            }

            DiscardInBuffer();

            Send(new GetBaudrateRequest());
            GetBaudrateResponse response = Read<GetBaudrateResponse>();

            return response != null ? response.baudrate : Baudrate.NONE;
        }

        public override bool SetBaudrate(Baudrate baudrate)
        {
            if (baudrate == Baudrate.NONE || !IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            Send(new SetBaudrateRequest(baudrate));
            SetBaudrateResponse response = Read<SetBaudrateResponse>();

            if (response == null)
            {
                return false;
            }

            // SetBaudrateResponse compares the echoed digit with the one expected for this rate,
            // so the rate has to be set before isSucceeded is read.
            response.baudrate = baudrate;

            return response.isSucceeded;
        }

        /// <summary>
        /// Returns NONE when the port is closed, when there is no reply, or when the role digit is
        /// neither 0 nor 1.
        /// </summary>
        public ModuleMode GetMode()
        {
            if (!IsOpen())
            {
                return ModuleMode.NONE;
            }

            DiscardInBuffer();

            Send(new GetModeRequest());
            GetModeResponse response = Read<GetModeResponse>();

            return response != null ? response.mode : ModuleMode.NONE;
        }

        public bool SetMode(ModuleMode mode)
        {
            if (mode == ModuleMode.NONE || !IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            Send(new SetModeRequest(mode));
            SetModeResponse response = Read<SetModeResponse>();

            if (response == null)
            {
                return false;
            }

            // SetModeResponse builds its expected "+ROLE=<n>" text from this field. Its default of
            // NONE would make isSucceeded false.
            response.mode = mode;

            return response.isSucceeded;
        }

        public bool GetAutoConnectMode()
        {
            if (!IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            Send(new GetAutoConnectModeRequest());
            GetAutoConnectModeResponse response = Read<GetAutoConnectModeResponse>();

            return response != null && response.isEnabled;
        }

        public bool SetAutoConnectMode(bool isEnable)
        {
            if (!IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            Send(new SetAutoConnectModeRequest(isEnable));
            SetAutoConnectModeResponse response = Read<SetAutoConnectModeResponse>();

            if (response == null)
            {
                return false;
            }

            // The expected echo depends on this flag. Left at its default of false, it would only
            // match a reply to disabling auto-connect.
            response.isEnabled = isEnable;

            return response.isSucceeded;
        }

        public bool GetAutoSearchMode()
        {
            if (!IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            Send(new GetAutoSearchModeRequest());
            GetAutoSearchModeResponse response = Read<GetAutoSearchModeResponse>();

            return response != null && response.isEnabled;
        }

        public bool SetAutoSearchMode(bool isEnable)
        {
            if (!IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            Send(new SetAutoSearchModeRequest(isEnable));
            SetAutoSearchModeResponse response = Read<SetAutoSearchModeResponse>();

            if (response == null)
            {
                return false;
            }

            // Same reason as for auto-connect: the echo check is built from this flag.
            response.isEnabled = isEnable;

            return response.isSucceeded;
        }

        public bool ClearPairAddress()
        {
            if (!IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            Send(new ClearPairAddressRequest());
            ClearPairAddressResponse response = Read<ClearPairAddressResponse>();

            return response != null && response.isSucceeded;
        }

        /// <summary>
        /// Connecting to a remote address gets a 3000 ms read window, the longest one used here,
        /// before the timeout is set back to 300 ms.
        /// </summary>
        public bool SetRemotePairAddress(string address)
        {
            if (!IsOpen())
            {
                return false;
            }

            DiscardInBuffer();

            readTimeout = 3000;
            Send(new SetRemotePairAddressRequest(address));
            SetRemotePairAddressResponse response = Read<SetRemotePairAddressResponse>();
            readTimeout = 300;

            return response != null && response.isSucceeded;
        }
    }
}
