/*
 * Drives a Microchip Bluetooth module over the serial port, one command per request object, and
 * reads each typed reply. Every single-command method discards stale input, sends the request,
 * then parses the reply with Read<T>. The composite methods (information, setup, pairing, reset)
 * chain these calls after EnterCommandMode and mostly end with Reboot. A baud rate the module
 * accepts is only kept in _nextBaudrate, and the next successful Reboot moves the port to it, so
 * SetBaudrate must be followed by Reboot. Reset instead moves the port to 115200 and drops any
 * pending rate.
 */
using DormeTix.Unity.EmbeddedSystem.IO;

using UnityEngine;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Microchip
{
    public class Controller : DormeTix.Unity.EmbeddedSystem.Bluetooth.Controller
    {
        /// <summary>
        /// Rate the module has accepted but only uses after a reboot; NONE means nothing is
        /// pending. Reboot copies it to the port's baudrate and clears it. Reset clears it without
        /// applying it.
        /// </summary>
        private Baudrate _nextBaudrate = Baudrate.NONE; //재부팅 후 적용될 통신 속도

        public override ModuleType type { get { return ModuleType.MICROCHIP; } }

        /// <summary>
        /// Returns null only when the port is closed. Otherwise it returns a Module whose fields
        /// are filled up to the first step that fails.
        /// </summary>
        public override Module GetModuleInformation()
        {
            bool isCompleted = true;

            if (!IsOpen()) { return null; }

            Module result = new Module(type);

            // & does not short-circuit, so the later queries are still sent after a failure. Once
            // isCompleted is false, no further field is stored in the result.
            if (!(isCompleted = isCompleted & EnterCommandMode())) { Debug.Log("모듈 명령어 모드 진입 실패"); }

            string name = GetName();
            isCompleted = isCompleted & !string.IsNullOrEmpty(name);
            if (isCompleted) { result.name = name; }
            else { Debug.Log("이름 가져오기 실패"); }

            string address = GetAddress();
            isCompleted = isCompleted & !string.IsNullOrEmpty(address);
            if (isCompleted) { result.address = address; }
            else { Debug.Log("MAC 주소 가져오기 실패"); }

            // The rate is stored only if every earlier step succeeded and the reply mapped to a
            // known rate.
            Baudrate baudrate = GetBaudrate();
            if (isCompleted && baudrate != Baudrate.NONE) { result.baudrate = baudrate; }
            else { Debug.Log("통신 속도 가져오기 실패"); }

            // Reboot ends command mode. Its outcome is only logged and never stops the partly
            // filled result from being returned.
            if (!Reboot()) { Debug.Log("모듈 재부팅 응답 없음"); }

            return result;
        }

        public override bool SetModuleInformation(Module module)
        {
            bool isCompleted = true;

            if (module == null || !IsOpen()) { return false; }

            // Each step is still sent after an earlier failure, because & evaluates both sides.
            // The return value is true only if all four steps succeeded.
            if (!(isCompleted = isCompleted & EnterCommandMode())) { Debug.Log("모듈 명령어 모드 진입 실패"); }

            if (!(isCompleted = isCompleted & SetName(module.name))) { Debug.Log("이름 저장 실패"); }

            // The new rate waits in _nextBaudrate until the Reboot below applies it to the port,
            // so module and port switch together.
            if (!(isCompleted = isCompleted & SetBaudrate(module.baudrate))) { Debug.Log("통신 속도 저장 실패"); }

            if (!(isCompleted = isCompleted & Reboot())) { Debug.Log("모듈 재부팅 실패"); }

            return isCompleted;
        }

        public override bool FactoryReset()
        {
            if (!IsOpen()) { return false; }

            // Unpair ends with a reboot that leaves command mode, so command mode is entered again
            // before the reset. Both calls always run.
            bool isCompleted = Unpair() & EnterCommandMode();
            if (!isCompleted)
            {
                Debug.Log("모듈 명령어 모드 진입 실패");
            }

            isCompleted = isCompleted & Reset();
            if (!isCompleted)
            {
                Debug.Log("모듈 초기화 실패");
            }

            return isCompleted;
        }

        public override bool Pair(Module module, bool isMaster)
        {
            if (module == null || !IsOpen()) { return false; }

            bool isCompleted = true;

            if (!(isCompleted = isCompleted & EnterCommandMode())) { Debug.Log("모듈 명령어 모드 진입 실패"); }

            if (isMaster)
            {
                // A master is given the peer address to connect to. A slave has every stored peer
                // forgotten instead.
                if (!(isCompleted = isCompleted & SetPairAddress(module.address))) { Debug.Log("모듈 페어링 주소 설정 실패"); }
            }
            else
            {
                if (!(isCompleted = isCompleted & ClearPairAddress())) { Debug.Log("모듈 페어링 주소 지우기 실패"); }

                // A failed read gives NONE, which differs from any real rate, so the rate is then
                // written anyway. If module.baudrate is NONE as well, nothing is written.
                Baudrate baudrate = GetBaudrate();
                if (module.baudrate != baudrate)
                {
                    if (!(isCompleted = isCompleted & SetBaudrate(module.baudrate))) { Debug.Log("통신 속도 저장 실패"); }
                }
            }

            // This reboot applies any rate stored above and ends command mode.
            if (!(isCompleted = isCompleted & Reboot())) { Debug.Log("모듈 재부팅 실패"); }

            return isCompleted;
        }

        public override bool Unpair()
        {
            if (!IsOpen()) { return false; }

            bool isCompleted = true;

            if (!(isCompleted = isCompleted & EnterCommandMode())) { Debug.Log("모듈 명령어 모드 진입 실패"); }

            if (!(isCompleted = isCompleted & ClearPairAddress())) { Debug.Log("모듈 페어링 주소 지우기 실패"); }

            if (!(isCompleted = isCompleted & Reboot())) { Debug.Log("모듈 재부팅 실패"); }

            return isCompleted;
        }

        public override bool EnterCommandMode()
        {
            if (!IsOpen()) { return false; }

            // Leftover input is dropped first so Read only sees the reply to this request. Every
            // command method below keeps the same discard, send, read order.
            DiscardInBuffer();
            Send(new EnterCommandModeRequest());
            EnterCommandModeResponse response = Read<EnterCommandModeResponse>();

            return response != null && response.isEntered;
        }

        public override bool Reset()
        {
            if (!IsOpen()) { return false; }

            DiscardInBuffer();
            // Reset and reboot replies get 1000 for readTimeout instead of 300. Afterwards it is
            // set to 300, not back to whatever it held before.
            this.readTimeout = 1000;
            Send(new ResetRequest());
            ResetResponse response = Read<ResetResponse>();
            this.readTimeout = 300;

            if (response == null || !response.isSucceeded) { return false; }

            _nextBaudrate = Baudrate.NONE;
            // After a factory reset the module talks at 115200, so the port follows and any
            // pending rate no longer applies.
            this.baudrate = Baudrate._115200; //공장 초기값으로 재부팅됨
            return true;
        }

        public override bool Reboot()
        {
            if (!IsOpen()) { return false; }

            DiscardInBuffer();
            this.readTimeout = 1000;
            Send(new RebootRequest());
            RebootResponse response = Read<RebootResponse>();
            this.readTimeout = 300;

            if (response == null || !response.isSucceeded) { return false; }

            // The port changes only when SetBaudrate stored a rate. For example,
            // SetBaudrate(_9600) followed by a successful Reboot switches the port to 9600.
            if (_nextBaudrate != Baudrate.NONE)
            {
                this.baudrate = _nextBaudrate; //재부팅 후 바뀐 통신 속도로 포트 변경
                _nextBaudrate = Baudrate.NONE;
            }
            return true;
        }

        public override string GetName()
        {
            if (!IsOpen()) { return string.Empty; }

            DiscardInBuffer();
            Send(new GetNameRequest());
            GetNameResponse response = Read<GetNameResponse>();

            // A missing reply gives an empty string, which GetModuleInformation treats as failure.
            return response != null ? response.name : string.Empty;
        }

        public override bool SetName(string name)
        {
            if (string.IsNullOrEmpty(name) || !IsOpen()) { return false; }

            DiscardInBuffer();
            Send(new SetNameRequest(name));
            SetNameResponse response = Read<SetNameResponse>();

            return response != null && response.isSucceeded;
        }

        public override string GetAddress()
        {
            if (!IsOpen()) { return string.Empty; }

            DiscardInBuffer();
            Send(new GetAddressRequest());
            GetAddressResponse response = Read<GetAddressResponse>();

            return response != null ? response.address : string.Empty;
        }

        public override Baudrate GetBaudrate()
        {
            if (!IsOpen()) { return Baudrate.NONE; }

            DiscardInBuffer();
            Send(new GetBaudrateRequest());
            GetBaudrateResponse response = Read<GetBaudrateResponse>();

            return response != null ? response.baudrate : Baudrate.NONE;
        }

        public override bool SetBaudrate(Baudrate baudrate)
        {
            // Only rates that have a module code (115200, 57600, 19200, 9600) are sent. NONE and
            // any other value return false before the port is touched.
            if (Request.GetBaudrateCode(baudrate) == null || !IsOpen()) { return false; }

            DiscardInBuffer();
            Send(new SetBaudrateRequest(baudrate));
            SetBaudrateResponse response = Read<SetBaudrateResponse>();

            if (response == null || !response.isSucceeded) { return false; }

            // The port keeps its current rate here, because the module keeps using the old rate
            // until it reboots.
            _nextBaudrate = baudrate; //재부팅 후 적용
            return true;
        }

        public bool SetPairAddress(string address)
        {
            if (string.IsNullOrEmpty(address) || !IsOpen()) { return false; }

            DiscardInBuffer();
            // The address may contain colons; the request strips them before sending the connect
            // command.
            Send(new SetPairAddressRequest(address));
            SetPairAddressResponse response = Read<SetPairAddressResponse>();

            return response != null && response.isSucceeded;
        }

        public bool ClearPairAddress()
        {
            if (!IsOpen()) { return false; }

            DiscardInBuffer();
            // The module forgets every bonded peer, which also returns it to slave.
            Send(new ClearPairAddressRequest());
            ClearPairAddressResponse response = Read<ClearPairAddressResponse>();

            return response != null && response.isSucceeded;
        }
    }
}
