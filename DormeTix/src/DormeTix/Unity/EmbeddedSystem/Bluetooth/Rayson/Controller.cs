/*
 * Drives a Rayson Bluetooth module with AT commands, using the same discard, send, read pattern
 * per command and chaining these calls into information, setup, pairing and reset sequences.
 * Settings take effect without a reboot: a successful SetBaudrate switches the port at once, and
 * Reboot sends nothing. Many replies are checked against the echoed command. So the controller
 * copies the requested name, rate, mode, address or flag into the response object before reading
 * isSucceeded. Pairing depends on the module's master or slave role, read with GetMode.
 */
using DormeTix.Unity.EmbeddedSystem.IO;

using UnityEngine;

namespace DormeTix.Unity.EmbeddedSystem.Bluetooth.Rayson
{
    public class Controller : DormeTix.Unity.EmbeddedSystem.Bluetooth.Controller
    {
        public override ModuleType type { get { return ModuleType.RAYSON; } }

        /// <summary>
        /// Returns null only for a closed port. No reboot ends this sequence.
        /// </summary>
        public override Module GetModuleInformation()
        {
            bool isCompleted = true;

            if (!IsOpen()) { return null; }

            Module result = new Module(type);

            // & evaluates both sides, so each later query is still sent after a failure. Only the
            // storing of fields stops once isCompleted is false.
            isCompleted = isCompleted & EnterCommandMode();

            if (!isCompleted)
            {
                Debug.Log("모듈 명령어 모드 진입 실패");
            }

            string name = GetName();
            isCompleted = isCompleted & !string.IsNullOrEmpty(name);
            if (isCompleted) { result.name = name; }
            else { Debug.Log("이름 가져오기 실패"); }

            string address = GetAddress();
            isCompleted = isCompleted & !string.IsNullOrEmpty(address);
            if (isCompleted) { result.address = address; }
            else { Debug.Log("MAC 주소 가져오기 실패"); }

            Baudrate baudrate = GetBaudrate();
            if (isCompleted && baudrate != Baudrate.NONE) { result.baudrate = baudrate; }
            else { Debug.Log("통신 속도 가져오기 실패"); }

            return result;
        }

        public override bool SetModuleInformation(Module module)
        {
            bool isCompleted = true;

            if (module == null || !IsOpen()) { return false; }

            isCompleted = isCompleted & EnterCommandMode();
            if (!isCompleted)
            {
                Debug.Log("모듈 명령어 모드 진입 실패");
            }

            isCompleted = isCompleted & SetName(module.name);
            if (!isCompleted)
            {
                Debug.Log("이름 저장 실패");
            }

            // SetBaudrate switches the port at once, so DisablePinCode below is sent at the new
            // rate.
            isCompleted = isCompleted & SetBaudrate(module.baudrate);
            if (!isCompleted)
            {
                Debug.Log("통신 속도 저장 실패");
            }

            // The PIN code is turned off as part of every setup; if this step fails, the result is
            // false.
            isCompleted = isCompleted & DisablePinCode();
            if (!isCompleted)
            {
                Debug.Log("핀코드 비활성화 실패");
            }

            return isCompleted;
        }

        public override bool FactoryReset()
        {
            if (!IsOpen()) { return false; }

            // Unpair runs first and both calls always run. Their combined result starts the rest
            // of the chain.
            bool isCompleted = Unpair() & EnterCommandMode();
            if (!isCompleted)
            {
                Debug.Log("모듈 명령어 모드 진입 실패");
            }

            isCompleted = isCompleted & DisablePinCode();
            if (!isCompleted)
            {
                Debug.Log("핀코드 비활성화 실패");
            }

            // Reset is sent last, after the PIN code has been turned off.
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

            // The current role decides which commands are needed. A failed read gives NONE, which
            // is handled like slave.
            ModuleMode mode = GetMode();
            if (isMaster)
            {
                if (mode != ModuleMode.MASTER)
                {
                    if (!(isCompleted = isCompleted & SetMode(ModuleMode.MASTER))) { Debug.Log("모듈 모드 변경 실패"); }
                }

                if (!(isCompleted = isCompleted & SetPairAddress(module.address))) { Debug.Log("모듈 페어링 주소 설정 실패"); }

                // Auto connect is switched on after the peer address is set. Its result is not
                // part of the return value.
                SetAutoConnectMode(true);
            }
            else
            {
                // A slave needs no change here. A master has its peer address cleared first, then
                // is set to slave.
                if (mode == ModuleMode.MASTER)
                {
                    if (!(isCompleted = isCompleted & ClearPairAddress())) { Debug.Log("모듈 페어링 주소 지우기 실패"); }
                    if (!(isCompleted = isCompleted & SetMode(ModuleMode.SLAVE))) { Debug.Log("모듈 모드 변경 실패"); }
                }

                // A failed read gives NONE, so the rate is rewritten. SetBaudrate returns false if
                // module.baudrate is NONE.
                Baudrate baudrate = GetBaudrate();
                if (module.baudrate != baudrate)
                {
                    if (!(isCompleted = isCompleted & SetBaudrate(module.baudrate))) { Debug.Log("통신 속도 저장 실패"); }
                }
            }

            return isCompleted;
        }

        public override bool Unpair()
        {
            if (!IsOpen()) { return false; }

            bool isCompleted = true;

            if (!(isCompleted = isCompleted & EnterCommandMode())) { Debug.Log("모듈 명령어 모드 진입 실패"); }

            // A module read as slave, or whose mode cannot be read, is left unchanged. The result
            // then only reflects command mode entry.
            if (GetMode() == ModuleMode.MASTER)
            {
                if (!(isCompleted = isCompleted & ClearPairAddress())) { Debug.Log("모듈 페어링 주소 지우기 실패"); }
                if (!(isCompleted = isCompleted & SetMode(ModuleMode.SLAVE))) { Debug.Log("모듈 모드 변경 실패"); }
            }

            return isCompleted;
        }

        public override bool EnterCommandMode()
        {
            if(!IsOpen()) { return false; }

            DiscardInBuffer();
            Send(new EnterCommandModeRequest());
            EnterCommandModeResponse response = Read<EnterCommandModeResponse>();

            // Both OK and ERROR after the echoed AT count as entered.
            return response != null && response.isEntered;
        }

        public override bool Reset()
        {
            if (!IsOpen()) { return false; }

            DiscardInBuffer();
            Send(new ResetRequest());
            ResetResponse response = Read<ResetResponse>();

            return response != null && response.isSucceeded;
        }

        /// <summary>
        /// Sends nothing and always returns true, even when the port is closed.
        /// </summary>
        public override bool Reboot()
        {
            //we dont' need to reboot

            return true;
        }

        public override string GetName()
        {
            if(!IsOpen()) { return string.Empty; }

            DiscardInBuffer();
            Send(new GetNameRequest());
            GetNameResponse response = Read<GetNameResponse>();

            return response != null ? response.name : string.Empty;
        }

        public override bool SetName(string name)
        {
            if (string.IsNullOrEmpty(name) || !IsOpen()) { return false; }

            DiscardInBuffer();
            // This reply gets 1000 for readTimeout. Afterwards 300 is set, whatever the earlier
            // value was.
            this.readTimeout = 1000;
            Send(new SetNameRequest(name));
            SetNameResponse response = Read<SetNameResponse>();
            this.readTimeout = 300;

            if (response == null) { return false; }

            // The parser looks for the echo ATN=<name>, so it needs the requested name before
            // isSucceeded is read.
            response.name = name;
            return response.isSucceeded;
        }

        public override string GetAddress()
        {
            if(!IsOpen()) { return string.Empty; }

            DiscardInBuffer();
            Send(new GetAddressRequest());
            GetAddressResponse response = Read<GetAddressResponse>();

            return response != null ? response.address : string.Empty;
        }

        public override Baudrate GetBaudrate()
        {
            if(!IsOpen()) { return Baudrate.NONE; }

            DiscardInBuffer();
            Send(new GetBaudrateRequest());
            GetBaudrateResponse response = Read<GetBaudrateResponse>();

            return response != null ? response.baudrate : Baudrate.NONE;
        }

        public override bool SetBaudrate(Baudrate baudrate)
        {
            if (baudrate == Baudrate.NONE || !IsOpen()) { return false; }

            DiscardInBuffer();
            this.readTimeout = 1000;
            Send(new SetBaudrateRequest(baudrate));
            SetBaudrateResponse response = Read<SetBaudrateResponse>();
            this.readTimeout = 300;

            if (response == null) { return false; }

            // Needed to build the expected ATL echo; without it isSucceeded is always false.
            response.baudrate = baudrate;
            if (!response.isSucceeded) { return false; }

            // This happens only after OK, because the confirmation itself is still read at the old
            // rate.
            this.baudrate = baudrate; //포트자체의 통신속도 변경
            return true;
        }

        public bool DisablePinCode()
        {
            if (!IsOpen()) { return false; }

            DiscardInBuffer();
            // The PIN reply also gets the longer readTimeout.
            this.readTimeout = 1000;
            Send(new DisablePinCodeRequest());
            DisablePinCodeResponse response = Read<DisablePinCodeResponse>();
            this.readTimeout = 300;

            return response != null && response.isSucceeded;
        }

        public ModuleMode GetMode()
        {
            if(!IsOpen()) { return ModuleMode.NONE; }

            DiscardInBuffer();
            Send(new GetModeRequest());
            GetModeResponse response = Read<GetModeResponse>();

            // NONE when no reply arrives or an unknown digit comes back.
            return response != null ? response.mode : ModuleMode.NONE;
        }

        public bool SetMode(ModuleMode mode)
        {
            // NONE is refused before anything is sent.
            if (mode == ModuleMode.NONE || !IsOpen()) { return false; }

            DiscardInBuffer();
            Send(new SetModeRequest(mode));
            SetModeResponse response = Read<SetModeResponse>();

            if (response == null) { return false; }
            
            // Picks the expected echo: ATR0 for master, ATR1 for slave.
            response.mode = mode;
            return response.isSucceeded;
        }

        public bool ClearPairAddress()
        {
            if (!IsOpen()) { return false; }

            DiscardInBuffer();
            Send(new ClearPairAddressRequest());
            ClearPairAddressResponse response = Read<ClearPairAddressResponse>();

            return response != null && response.isSucceeded;
        }

        public bool SetPairAddress(string address)
        {
            if (string.IsNullOrEmpty(address) || !IsOpen()) { return false; }

            DiscardInBuffer();
            this.readTimeout = 1000;
            Send(new SetPairAddressRequest(address));
            SetPairAddressResponse response = Read<SetPairAddressResponse>();
            this.readTimeout = 300;

            if (response == null) { return false; }

            // The echo compared is ATD= followed by this address with its colons removed.
            response.address = address;
            return response.isSucceeded;
        }

        public bool SetAutoConnectMode(bool isEnabled)
        {
            if (!IsOpen()) { return false; }

            DiscardInBuffer();
            Send(new SetAutoConnectModeRequest(isEnabled));
            SetAutoConnectModeResponse response = Read<SetAutoConnectModeResponse>();

            if (response == null) { return false; }

            // Picks the expected echo: ATO0 when enabling, ATO1 when disabling.
            response.isEnabled = isEnabled;
            return response.isSucceeded;
        }
    }
}
