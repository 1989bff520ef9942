/*
 * Drives a Unity panel that picks a serial port, finds which Bluetooth controller answers on it,
 * shows the module's name, address and baudrate, and writes edits, factory resets or pairing back
 * to the module. Clicking the port dropdown starts a USB serial scan that fills its options. The
 * check button then calls ShowModuleInformation, which probes controllers and baudrates on worker
 * tasks and stores targetController and targetModule. Each step is reported through the status
 * property, whose setter redraws messages and panels in SetStatusGUI and raises onStatusChanged.
 * The edit toggles, the baudrate dropdown and the reset toggle compare the inputs with
 * targetModule to show or hide Apply and Cancel. Apply runs ExecuteModuleSetting, which can reset
 * the module first, then writes the values and reloads them.
 */
using DormeTix.Unity.EmbeddedSystem.Bluetooth;
using DormeTix.Unity.EmbeddedSystem.IO;
using DormeTix.Unity.Engine.IO;
using DormeTix.Unity.Engine.UI;
using System;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Galbetro.Tool.Bluetooth
{
    public class ModuleSetting : MonoBehaviour
    {
        /// <summary>
        /// Progress of the current operation; most operations go from a plain member to its
        /// Completed or Failed member. IsFailedStatus matches failures by the Failed suffix, while
        /// IsExecuteStatus and IsGetInfoCompleted list members by hand, so a new member counts as
        /// running or loaded only if it is added to those lists.
        /// </summary>
        public enum Status
        {
            None,
            PortNotSelect,
            GetInfo,
            GetInfoCompleted,
            GetInfoFailed,
            SetInfo,
            SetInfoCompleted,
            SetInfoFailed,
            GetMasterInfo,
            GetMasterInfoCompleted,
            GetMasterInfoFailed,
            GetSlaveInfo,
            GetSlaveInfoCompleted,
            GetSlaveInfoFailed,
            MasterPair,
            MasterPairCompleted,
            MasterPairFailed,
            SlavePair,
            SlavePairCompleted,
            SlavePairFailed,
            Unpair,
            UnpairCompleted,
            UnpairFailed,
            FactoryReset,
            FactoryResetCompleted,
            FactoryResetFailed
        }

        /// <summary>
        /// Raised from the status setter with the new value, after SetStatusGUI has redrawn the
        /// panel.
        /// </summary>
        public UnityEvent<Status> onStatusChanged { get; } = new UnityEvent<Status>();
        
        /// <summary>
        /// Raised with the chosen option's text, but only when the list has entries and that text
        /// is not null.
        /// </summary>
        public UnityEvent<string> onPortNameChanged { get; } = new UnityEvent<string>();

        /// <summary>
        /// Shown only while status is one of the three info-Completed values; see SetStatusGUI.
        /// </summary>
        [SerializeField] private GameObject _moduleInfoObject;
        /// <summary>
        /// Shown for every other status except None; _progressImage inside it is active only while
        /// IsExecuteStatus is true.
        /// </summary>
        [SerializeField] private GameObject _progressObject;

        [SerializeField] private Image _progressImage;
        [SerializeField] private TMP_Text _messageText;

        [Header("연결 GUI")]

        [SerializeField] private PortDropdown _portDropdown;
        [SerializeField] private Button _checkButton;
        [SerializeField] private TMP_Text _checkText;

        [Space]
        [Header("모듈 설정 GUI")]

        [SerializeField] private TMP_Text _modelText;
        [SerializeField] private TMP_InputField _nameInputField;
        [SerializeField] private Toggle _nameEditToggle;
        [SerializeField] private Image _nameEditImage;
        [SerializeField] private TMP_Text _addressText;
        [SerializeField] private TMP_Dropdown _baudrateDropdown;
        /// <summary>
        /// RefreshModuleInfoGUI deactivates each non-null object here on every refresh.
        /// </summary>
        [SerializeField] private GameObject[] _pinObjects;
        [SerializeField] private TMP_InputField _pinInputField;
        [SerializeField] private Toggle _pinEditToggle;
        [SerializeField] private Image _pinEditImage;
        /// <summary>
        /// SetNameEditGUI and SetPinEditGUI show the cancel sprite while a field is editable and
        /// the edit sprite otherwise.
        /// </summary>
        [SerializeField] private Sprite _editSprite;
        [SerializeField] private Sprite _cancelSprite;

        [Header("모듈 설정 버튼")]

        [Space]
        [SerializeField] private Button _applyButton;
        [SerializeField] private Button _cancelButton;
        [SerializeField] private Button _resetButton;
        [SerializeField] private SlideToggle _resetToggle;
        /// <summary>
        /// Default colors given to the reset button's ButtonEffect when the reset toggle is on or
        /// off.
        /// </summary>
        [SerializeField] private Color _resetEnableTextColor = Color.white;
        [SerializeField] private Color _resetDisableTextColor = new Color(0.39215f, 0.39215f, 0.39215f, 1f);

        /// <summary>
        /// Reads the visible caption, not an option, so it is empty until a port is shown; callers
        /// treat empty as no port selected.
        /// </summary>
        public string portName => _portDropdown.captionText.text;

        /// <summary>
        /// Controller found for the current port by the last check; null after ResetVariable or a
        /// failed check.
        /// </summary>
        public Controller targetController { get; private set; }

        /// <summary>
        /// Values last read from the module; OnModuleInfoChanged compares the inputs with it and
        /// Cancel restores from it.
        /// </summary>
        public Module targetModule { get; private set; }
        public Status status
        {
            get => _status;

            set
            {
                // Redraws and notifies when SetStruct returns true for this assignment, and for
                // None in any case, so setting None again still runs ResetVariable through
                // SetStatusGUI.
                if (DormeTix.CSharp.System.Compare.SetStruct(ref _status, value)
                    || value == Status.None)
                {
                    Debug.Log(_status.ToString());

                    SetStatusGUI(_status);
                    onStatusChanged?.Invoke(_status);
                }
            }
        }

        private Status _status;

        /// <summary>
        /// Record whether onEndEdit or onDeselect has already fired since the field was selected;
        /// the second handler of the pair performs the rollback.
        /// </summary>
        private bool _nameEventFlag = false;
        private bool _pinEventFlag = false;

        /// <summary>
        /// Text captured when editing starts, used to roll back a cancelled or emptied edit.
        /// </summary>
        private string _prevName;
        private string _prevPin;

        private void Start()
        {
            // Both panels stay hidden until status leaves None.
            _moduleInfoObject.SetActive(false);
            _progressObject.SetActive(false);

            _portDropdown.onItemsCreate.AddListener(OnPortItemsCreate);
            _portDropdown.onItemsDestroy.AddListener(OnPortItemsDestroy);
            _portDropdown.onPointerClick.AddListener(OnPortDropdownClick);
            _portDropdown.onValueChanged.AddListener(OnPortValueChanged);
            _checkButton.onClick.AddListener(OnCheckButtonClicked);

            _nameInputField.onEndEdit.AddListener(OnEndNameEdit);
            _nameInputField.onSelect.AddListener(OnNameInputFieldSelect);
            _nameInputField.onDeselect.AddListener(OnNameInputfieldDeselect);
            _nameEditToggle.onValueChanged.AddListener(OnNameEditToggleValueChanged);
            _baudrateDropdown.onValueChanged.AddListener(OnBaudrateDropdownValueChanged);
            _pinInputField.onEndEdit.AddListener(OnEndPinEdit);
            _pinInputField.onSelect.AddListener(OnPinInputFieldSelect);
            _pinInputField.onDeselect.AddListener(OnPinInputfieldDeselect);
            _pinEditToggle.onValueChanged.AddListener(OnPinEditToggleValueChanged);
            _applyButton.onClick.AddListener(OnApplyButtonClick);
            _cancelButton.onClick.AddListener(OnCancelButtonClick);
            _resetButton.onClick.AddListener(OnResetButtonClick);
            _resetToggle.onValueChanged.AddListener(OnResetToggleValueChanged);

            // Apply and Cancel stay hidden until an input differs from targetModule.
            EnableSetButtons(false);
        }

        /// <summary>
        /// Clears the detected controller and module and all rollback state. Turning the reset
        /// toggle off here also drops any pending reset, since ExecuteModuleSetting reads that
        /// toggle.
        /// </summary>
        private void ResetVariable()
        {
            targetController = null;
            targetModule = null;

            _prevName = string.Empty;
            _nameEventFlag = false;

            _prevPin = string.Empty;
            _pinEventFlag = false;

            _resetToggle.isOn = false;
        }

        private void OnPortDropdownClick()
        {
            // A click during a running scan keeps the current options and listener instead of
            // restarting.
            if (UsbSerial.IsScanning())
                return;

            // The list is rebuilt from scratch; OnDiscover appends each port the scan reports.
            _portDropdown.options.Clear();

            UsbSerial.onDiscover.AddListener(OnDiscover);
            UsbSerial.StartScan();
        }

        private void OnPortItemsDestroy()
        {
            _portDropdown.options.Clear();
        }

        /// <summary>
        /// The scan stops and OnDiscover is detached when the dropdown raises onItemsCreate, so
        /// ports reported after that are not added.
        /// </summary>
        private void OnPortItemsCreate()
        {
            UsbSerial.onDiscover.RemoveListener(OnDiscover);
            UsbSerial.StopScan();
        }

        private void OnPortValueChanged(int index)
        {
            // Guards an empty list, for example after OnPortItemsDestroy cleared it, and a null
            // option text.
            if(_portDropdown.options.Count > 0 && _portDropdown.options[index].text != null)
                onPortNameChanged?.Invoke(_portDropdown.options[index].text);
        }

        private void OnDiscover(string port)
        {
            _portDropdown.options.Add(new TMP_Dropdown.OptionData(port));
            _portDropdown.RefreshShownValue();
        }

        private async void OnCheckButtonClicked()
        {
            await ShowModuleInformation();
        }

        /// <summary>
        /// Tries each known controller type at each baudrate on the port and returns the first that
        /// enters command mode. Returns null when portName is empty or nothing answers. The
        /// returned controller has been rebooted and closed, so callers must open it again.
        /// </summary>
        public Controller GetTargetController(string portName)
        {
            if (string.IsNullOrEmpty(portName))
                return null;

            bool isTarget(Controller controller)
            {
                // Up to three EnterCommandMode attempts: count is tested as 3, 2 and 1, and the
                // test at 0 ends the loop.
                uint count = 3;
                while(count-- > 0)
                {
                    if(controller.EnterCommandMode())
                        return true;
                }

                return false;
            }

            // With 3 controllers and 4 baudrates, a silent port costs 12 combinations and up to 36
            // command-mode attempts, in the order listed here.
            Controller[] controllers = { new DormeTix.Unity.EmbeddedSystem.Bluetooth.Rayson.Controller(), new DormeTix.Unity.EmbeddedSystem.Bluetooth.Shenzhen.Controller(), new DormeTix.Unity.EmbeddedSystem.Bluetooth.Microchip.Controller() };
            Baudrate[] baudrates = { Baudrate._115200, Baudrate._9600, Baudrate._19200, Baudrate._57600 };
            for (int p = 0; p < controllers.Length; p++)
            {
                for (int b = 0; b < baudrates.Length; b++)
                {
                    Controller c = controllers[p];

                    // The port is opened once per controller at the first baudrate that reaches
                    // this line; later baudrates only change c.baudrate on the open connection.
                    if (!c.IsOpen())
                        c.Open(portName, baudrates[b]);

                    c.baudrate = baudrates[b];
                    if(isTarget(c))
                    {
                        c.Reboot();
                        c.Close();
                        return c;
                    }
                }
                // Closed before the next controller type is tried, so that type can open the port
                // itself.
                controllers[p].Close();
            }

            return null;
        }

        // 연결되어 있는 모듈의 정보를 얻어옴
        public Module GetModuleInformation(bool changeStatus = true, bool isPairMode = false, bool isMaster = false)
        {
            // Uses the controller from the last check; returns null if there is none.
            return GetModuleInformation(targetController, changeStatus, isPairMode, isMaster);
        }
        /// <summary>
        /// Opens, reads and closes the controller around a single call. With changeStatus true, it
        /// sets the Get, GetMaster or GetSlave status before the read and the matching Completed or
        /// Failed member after it, chosen by isPairMode and isMaster. A null module counts as
        /// failure.
        /// </summary>
        public Module GetModuleInformation(Controller controller, bool changeStatus = true, bool isPairMode = false, bool isMaster = false)
        {
            if (controller == null)
                return null;

            if(changeStatus)
                status = isPairMode ? (isMaster ? Status.GetMasterInfo : Status.GetSlaveInfo) : Status.GetInfo;

            controller.Open();
            Module module = controller.GetModuleInformation();
            controller.Close();
            
            if (changeStatus)
                status = module != null ? (isPairMode ? (isMaster ? Status.GetMasterInfoCompleted : Status.GetSlaveInfoCompleted) : Status.GetInfoCompleted) : (isPairMode ? (isMaster ? Status.GetMasterInfoFailed : Status.GetSlaveInfoFailed) : Status.GetInfoFailed);

            return module;
        }

        /// <summary>
        /// Detection and reading run on worker tasks with changeStatus false, and status is set
        /// only here after each await. Example: isPairMode true and isMaster false gives
        /// GetSlaveInfo, then GetSlaveInfoCompleted or GetSlaveInfoFailed.
        /// </summary>
        public async Task ShowModuleInformation(bool isPairMode = false, bool isMaster = false)
        {
            if (string.IsNullOrEmpty(portName))
                return;

            // Clears the previous result first, so a failed check leaves targetController and
            // targetModule null.
            ResetVariable();

            status = isPairMode ? (isMaster ? Status.GetMasterInfo : Status.GetSlaveInfo) : Status.GetInfo;

            Controller controller = await Task.Run(() => GetTargetController(portName));
            if (controller == null)
            {
                targetController = null;
                targetModule = null;
            }
            else
            {
                targetController = controller;
                targetModule = await Task.Run(() => GetModuleInformation(controller, false, isPairMode, isMaster));
            }

            status = targetModule != null ? (isPairMode ? (isMaster ? Status.GetMasterInfoCompleted : Status.GetSlaveInfoCompleted) : Status.GetInfoCompleted) : (isPairMode ? (isMaster ? Status.GetMasterInfoFailed : Status.GetSlaveInfoFailed) : Status.GetInfoFailed);
        }

        /// <summary>
        /// Fills the widgets without raising their change events, so loading a module is not
        /// treated as a user edit.
        /// </summary>
        private void RefreshModuleInfoGUI(Module module)
        {
            if (module == null)
                return;

            // The model caption depends on the module type; any type not listed leaves it empty.
            switch (module.type)
            {
                case ModuleType.RAYSON:
                    _modelText.text = "BT-N007";
                    break;

                case ModuleType.MICROCHIP:
                    _modelText.text = "BLE-N012";
                    break;

                case ModuleType.SHENZHEN:
                    _modelText.text = "BLE-RS01";
                    break;

                case ModuleType.ACKME:
                    _modelText.text = "BLE-ACK0";
                    break;

                default:
                    _modelText.text = string.Empty;
                    break;
            }

            _nameInputField.SetTextWithoutNotify(string.IsNullOrEmpty(module.name) ? string.Empty : module.name);
            _addressText.text = string.IsNullOrEmpty(module.address) ? string.Empty : module.address;

            // String으로 변환 하기 때문에 보레이트 값 변경시 새로 정의하는 작업이 필요함
            string captionBaudrateText = ((int)module.baudrate).ToString();
            // The baudrate is matched by option text. For example, a module at _9600 gives "9600".
            // findIndex stays -1 when no option has that text.
            int findIndex = -1;
            for (int i = 0; i < _baudrateDropdown.options.Count; i++)
            {
                if (_baudrateDropdown.options[i].text == captionBaudrateText)
                {
                    findIndex = i;
                    break;
                }
            }
            _baudrateDropdown.SetValueWithoutNotify(findIndex);

            // The pin objects are switched off on every refresh.
            bool enablePinGUI = false;
            foreach (GameObject o in _pinObjects)
            {
                if (o)
                    o.SetActive(enablePinGUI);
            }

            _pinInputField.SetTextWithoutNotify(string.IsNullOrEmpty(module.pinCode) ? string.Empty : module.pinCode);
        }

        private void OnNameInputFieldSelect(string value)
        {
            // Starting an edit stores the rollback text and rearms the onEndEdit/onDeselect pair.
            _prevName = value;
            _nameEventFlag = false;
        }

        private void OnEndNameEdit(string value)
        {
            // The first of onEndEdit and onDeselect only sets the flag. If onDeselect came first,
            // this later call turns the toggle off and restores _prevName, which discards the
            // typed name. The field is locked again in either case.
            if(_nameEventFlag)
            {
                _nameEditToggle.SetIsOnWithoutNotify(false);
                _nameInputField.SetTextWithoutNotify(_prevName);
            }
            else
            {
                _nameEventFlag = true;
            }

            SetNameEditGUI(false);
        }

        private void OnNameInputfieldDeselect(string value)
        {
            // If onEndEdit already ran, this turns the toggle off and restores _prevName only when
            // the field was left empty, so a non-empty typed name is kept.
            if(_nameEventFlag)
            {
                _nameEditToggle.SetIsOnWithoutNotify(false);

                if(string.IsNullOrEmpty(_nameInputField.text))
                    _nameInputField.SetTextWithoutNotify(_prevName);
            }
            else
            {
                _nameEventFlag = true;
            }
        }

        private void OnNameEditToggleValueChanged(bool isOn)
        {
            // On: unlocks and focuses the field. Off: reverts to _prevName only after one of the
            // end-edit/deselect pair has fired; while the flag is false nothing happens here.
            if (isOn)
            {
                SetNameEditGUI(true);
                _nameInputField.Select();
            }
            else
            {
                if(_nameEventFlag)
                {
                    SetNameEditGUI(false);
                    _nameInputField.SetTextWithoutNotify(_prevName);
                }
            }
        }

        private void SetNameEditGUI(bool enable)
        {
            // Each lock or unlock also checks again whether Apply and Cancel should be shown.
            if (enable)
            {
                _nameEditImage.sprite = _cancelSprite;
                _nameInputField.interactable = true;
            }
            else
            {
                _nameEditImage.sprite = _editSprite;
                _nameInputField.interactable = false;
            }
            EnableSetButtons(OnModuleInfoChanged());
        }

        private void OnBaudrateDropdownValueChanged(int value)
        {
            // Any baudrate choice is checked against targetModule.
            EnableSetButtons(OnModuleInfoChanged());
        }

        private void OnPinInputFieldSelect(string value)
        {
            // The pin field uses the same rollback logic as the name field, with _prevPin and
            // _pinEventFlag.
            _prevPin = value;
            _pinEventFlag = false;
        }

        private void OnEndPinEdit(string value)
        {
            if (_pinEventFlag)
            {
                _pinEditToggle.SetIsOnWithoutNotify(false);
                _pinInputField.SetTextWithoutNotify(_prevPin);
            }
            else
            {
                _pinEventFlag = true;
            }

            SetPinEditGUI(false);
        }

        private void OnPinInputfieldDeselect(string value)
        {
            if (_pinEventFlag)
            {
                _pinEditToggle.SetIsOnWithoutNotify(false);

                if (string.IsNullOrEmpty(_pinInputField.text))
                    _pinInputField.SetTextWithoutNotify(_prevPin);
            }
            else
            {
                _pinEventFlag = true;
            }
        }

        private void OnPinEditToggleValueChanged(bool isOn)
        {
            if (isOn)
            {
                SetPinEditGUI(true);
                _pinInputField.Select();
            }
            else
            {
                if (_pinEventFlag)
                {
                    SetPinEditGUI(false);
                    _pinInputField.SetTextWithoutNotify(_prevPin);
                }
            }
        }

        private void SetPinEditGUI(bool enable)
        {
            if (enable)
            {
                _pinEditImage.sprite = _cancelSprite;
                _pinInputField.interactable = true;
            }
            else
            {
                _pinEditImage.sprite = _editSprite;
                _pinInputField.interactable = false;
            }

            // Each lock or unlock of the pin field also checks again whether Apply and Cancel
            // should be shown.
            EnableSetButtons(OnModuleInfoChanged());
        }

        // true: 입력 값이 다름, false: 값이 같음
        private bool OnModuleInfoChanged()
        {
            // With no loaded module nothing counts as changed, so Apply stays hidden.
            if (targetModule == null)
                return false;

            // result starts true and any input that differs clears it; an empty name or pin counts
            // as unchanged. Example: with the name unchanged and a caption of "9600" against a
            // module at _115200, result is cleared and the method returns true.
            bool result = true;

            result &= string.IsNullOrEmpty(_nameInputField.text) || _nameInputField.text == targetModule.name;
            result &= _baudrateDropdown.captionText.text == ((int)targetModule.baudrate).ToString();

            // The pin is compared only for this one module type.
            if (targetModule.type == ModuleType.RAYSON)
                result &= string.IsNullOrEmpty(_pinInputField.text) || _pinInputField.text == targetModule.pinCode;

            // A pending factory reset always counts as a change.
            result &= !_resetToggle.isOn;

            return !result;
        }

        private void OnResetButtonClick()
        {
            // Animates the toggle to the opposite state; OnResetToggleValueChanged reacts to the
            // new value.
            _resetToggle.Play(!_resetToggle.isOn);
        }

        private void OnResetToggleValueChanged(bool isOn)
        {
            _resetButton.GetComponent<Galbetro.Tool.UI.ButtonEffect>().defaultColor = isOn ? _resetEnableTextColor : _resetDisableTextColor;

            if(isOn)
            {
                // Previews the default values in the widgets while keeping the current address and
                // type; targetModule must be set when the toggle turns on.
                Module defaultModule = Module.DEFAULT;
                defaultModule.address = targetModule.address;
                defaultModule.type = targetModule.type;

                // For this type the previewed baudrate is set to _9600.
                if (targetModule.type == ModuleType.RAYSON)
                    defaultModule.baudrate = Baudrate._9600;

                RefreshModuleInfoGUI(defaultModule);
            }

            EnableSetButtons(OnModuleInfoChanged());
        }

        private void EnableSetButtons(bool isOn)
        {
            _applyButton.gameObject.SetActive(isOn);
            _cancelButton.gameObject.SetActive(isOn);
        }

        private void OnCancelButtonClick()
        {
            // Turns the reset toggle off and refills the widgets from targetModule, which discards
            // the edits.
            _resetToggle.Play(false);
            RefreshModuleInfoGUI(targetModule);
            EnableSetButtons(false);
        }

        private async void OnApplyButtonClick()
        {
            if (targetController == null || targetModule == null)
                return;

            // The module to write takes its name and pin from the inputs, and its address and type
            // from the stored module.
            Module module = new Module()
            {
                name = _nameInputField.text,
                pinCode = _pinInputField.text,

                address = targetModule.address,
                type = targetModule.type,
                baudrate = Baudrate._115200,
            };

            // The baudrate is parsed by name: a caption of "57600" becomes "_57600". If parsing
            // fails or gives NONE, the _115200 set above is kept.
            if (Enum.TryParse(string.Format("_{0}", _baudrateDropdown.captionText.text), out Baudrate baudrate))
            {
                if (baudrate != Baudrate.NONE)
                    module.baudrate = baudrate;
            }

            // Hidden before the write so the write cannot be started twice.
            EnableSetButtons(false);

            await ExecuteModuleSetting(targetController, module);
        }

        /// <summary>
        /// With the reset toggle on, this resets the module, waits, and detects the controller
        /// again. It stops with FactoryResetFailed if either step fails. Otherwise it writes the
        /// module and, on success, reloads it.
        /// </summary>
        private async Task ExecuteModuleSetting(Controller controller, Module module)
        {
            if (controller == null || module == null)
                return;

            if (_resetToggle.isOn)
            {
                status = Status.FactoryReset;

                bool isSucceeded = true;
    
                bool resetted = true;
                // resetted receives the reset result, and isSucceeded is and-ed with it in the
                // same expression.
                isSucceeded &= resetted = await Task.Run(() => FactoryReset(controller, false));
                if(resetted)
                {
                    await Task.Delay(1000);

                    // Detection runs again because GetTargetController probes every baudrate
                    // afresh; the controller it returns replaces the one passed in for the write
                    // below.
                    controller = await Task.Run(() => GetTargetController(portName));

                    isSucceeded &= controller != null;
                }

                if(isSucceeded)
                {
                    await Task.Delay(1000);
                    status = Status.FactoryResetCompleted;
                }
                else
                {
                    status = Status.FactoryResetFailed;
                    return;
                }
            }

            status = Status.SetInfo;
            if(await Task.Run(() => SetModuleInformation(controller, module, false)))
            {
                await Task.Delay(500);
                status = Status.SetInfoCompleted;
                // Reloading calls ResetVariable, which also turns the reset toggle off, and
                // refreshes the widgets from what the module now reports.
                await ShowModuleInformation();
            }
            else
            {
                status = Status.SetInfoFailed;
            }
        }

        public bool SetModuleInformation(Module module, bool changeStatus = true)
        {
            // Writes through the controller from the last check.
            return SetModuleInformation(targetController, module, changeStatus);
        }

        /// <summary>
        /// Uses the same open/call/close pattern as GetModuleInformation. With changeStatus true it
        /// reports SetInfo, then SetInfoCompleted or SetInfoFailed.
        /// </summary>
        public bool SetModuleInformation(Controller controller, Module module, bool changeStatus = true)
        {
            if (controller == null || module == null)
                return false;

            if (changeStatus)
                status = Status.SetInfo;

            controller.Open();
            bool result = controller.SetModuleInformation(module);
            controller.Close();

            if (changeStatus)
                status = result ? Status.SetInfoCompleted : Status.SetInfoFailed;

            return result;
        }

        /// <summary>
        /// With changeStatus true it reports FactoryReset, then FactoryResetCompleted or
        /// FactoryResetFailed. ExecuteModuleSetting passes false and sets these itself.
        /// </summary>
        public bool FactoryReset(Controller controller, bool changeStatus = true)
        {
            if (controller == null)
                return false;

            if (changeStatus)
                status = Status.FactoryReset;

            controller.Open();
            bool result = controller.FactoryReset();
            controller.Close();

            if (changeStatus)
                status = result ? Status.FactoryResetCompleted : Status.FactoryResetFailed;

            return result;
        }

        /// <summary>
        /// Detects the controller again instead of using targetController. If none is found, Pair
        /// receives null and returns false, and that is reported as the Failed member.
        /// </summary>
        public async Task<bool> ExecutePair(Module module, bool isMaster = false, bool changeStatus = true)
        {
            if (changeStatus)
                status = isMaster ? Status.MasterPair : Status.SlavePair;

            Controller c = await Task.Run(() => GetTargetController(portName));
            bool paired = await Task.Run(() => Pair(c, module, isMaster));

            if (changeStatus)
                status = isMaster ? (paired ? Status.MasterPairCompleted : Status.MasterPairFailed) : (paired ? Status.SlavePairCompleted : Status.SlavePairFailed);

            return paired;
        }

        public bool Pair(Controller controller, Module module, bool isMaster = false)
        {
            // Returns false without touching the port when either argument is null.
            if (controller == null || module == null)
                return false;

            controller.Open();
            bool result = controller.Pair(module, isMaster);
            controller.Close();

            return result;
        }

        /// <summary>
        /// Unlike FactoryReset and SetModuleInformation, this sets no status.
        /// </summary>
        public bool Unpair(Controller controller)
        {
            if (controller == null)
                return false;

            controller.Open();
            bool result = controller.Unpair();
            controller.Close();

            return result;
        }

        /// <summary>
        /// Sets the message text for the new status; statuses without a case keep the previous
        /// message. None clears state through ResetVariable. GetInfoCompleted loads targetModule
        /// into the widgets, but the master and slave Completed values do not.
        /// </summary>
        private void SetStatusGUI(Status status)
        {
            switch (status)
            {
                case Status.None:
                    ResetVariable();
                    break;

                case Status.GetInfo:
                    _messageText.text = "블루투스 정보를 확인 중입니다.";
                    break;

                case Status.GetInfoCompleted:
                    RefreshModuleInfoGUI(targetModule);
                    break;

                case Status.GetInfoFailed:
                    _messageText.text = "블루투스 정보를 확인할 수 없습니다.\r\n다시 시도해 주세요.";
                    break;

                case Status.SetInfo:
                    _messageText.text = "블루투스 정보를 저장 중입니다.";
                    break;

                case Status.SetInfoFailed:
                    _messageText.text = "블루투스 정보 저장을 실패하였습니다.\r\n다시 시도해 주세요.";
                    break;

                case Status.MasterPair:
                    _messageText.text = "블루투스를 마스터 모드로 설정 중입니다.";
                    break;

                case Status.MasterPairCompleted:
                    _messageText.text = "";
                    break;

                case Status.MasterPairFailed:
                    _messageText.text = "마스터 모드 설정을 실패하였습니다.";
                    break;

                case Status.SlavePair:
                    _messageText.text = "블루투스를 슬레이브 모드로 설정 중입니다.";
                    break;

                case Status.SlavePairCompleted:
                    _messageText.text = "";
                    break;

                case Status.SlavePairFailed:
                    _messageText.text = "슬레이브 모드 설정을 실패하였습니다.";
                    break;

                case Status.FactoryReset:
                    _messageText.text = "블루투스를 초기화 중입니다.";
                    break;

                case Status.Unpair:
                    _messageText.text = "블루투스 페어링을 해제 중입니다.";
                    break;

                case Status.UnpairCompleted:
                    _messageText.text = "블루투스 페어링이 해제되었습니다.";
                    break;

                case Status.UnpairFailed:
                    _messageText.text = "블루투스 페어링 해제를 실패하였습니다.\r\n다시 시도해 주세요.";
                    break;

                case Status.FactoryResetFailed:
                    _messageText.text = "블루투스 초기화를 실패하였습니다.\r\n다시 시도해 주세요.";
                    break;
            }

            // The check button is disabled while an operation runs. The info panel shows for the
            // three info-Completed values, and the progress panel for every other value except
            // None.
            bool executeStatus = IsExecuteStatus();
            bool isInfoCompleted = IsGetInfoCompleted();

            _checkButton.interactable = !executeStatus;

            _moduleInfoObject.SetActive(isInfoCompleted && status != Status.None);
            _progressObject.SetActive(!isInfoCompleted && status != Status.None);

            _progressImage.gameObject.SetActive(executeStatus);
        }

        public bool IsExecuteStatus()
        {
            // Lists the values that count as running; Unpair is not among them, so it neither
            // disables checking nor shows the progress image.
            return status == Status.GetInfo
                || status == Status.GetMasterInfo
                || status == Status.GetSlaveInfo 
                || status == Status.SetInfo
                || status == Status.FactoryReset
                || status == Status.MasterPair
                || status == Status.SlavePair;
        }

        public bool IsFailedStatus()
        {
            // Matches by member name, so it covers all eight Failed members.
            return status.ToString().EndsWith("Failed");
        }

        public bool IsGetInfoCompleted()
        {
            return status == Status.GetInfoCompleted
                || status == Status.GetMasterInfoCompleted
                || status == Status.GetSlaveInfoCompleted;
        }

        public bool IsPairExecutable()
        {
            // Pairing needs a shown port and a status that is None, GetInfoCompleted,
            // MasterPairCompleted or any failure.
            return !string.IsNullOrEmpty(portName)
                && (status == Status.None || status == Status.GetInfoCompleted || status == Status.MasterPairCompleted || IsFailedStatus());
        }
    }
}
