/*
 * Drives a Bluetooth pairing screen built on one or two ModuleSetting panels, chosen by the slide
 * toggle. In single mode only the left panel is used, and a guide panel walks the user through
 * swapping modules. Dual mode pairs the left and right panels directly. Status and port-name
 * events from the panels feed RefreshGUI, and left-panel status changes also feed RefreshGuideGUI.
 * The pair toggle marks a running pairing flow: clicks can only turn it on, and the code clears it
 * without notification when the flow ends.
 */
using DormeTix.Unity.Engine.UI;
using System.Collections.Generic;
using System.Threading.Tasks;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using DormeTix.Unity.EmbeddedSystem.Bluetooth;

namespace Galbetro.Tool.Bluetooth
{
    public class ModularSetting : MonoBehaviour
    {
        [SerializeField]
        private SlideToggle _settingTypeToggle;
        [SerializeField]
        private Toggle _pairToggle;
        [SerializeField]
        private TMP_Text _pairText;
        [SerializeField]
        private Toggle _unpairToggle;
        [SerializeField]
        private TMP_Text _unpairText;
        [SerializeField]
        private Button _resetButton;
        [SerializeField]
        private TMP_Text _resetText;

        [SerializeField]
        private Color _enableTextColor = Color.white;
        [SerializeField]
        private Color _disableTextColor;

        [SerializeField, Space]
        private ModuleSetting _leftSetting;
        [SerializeField]
        private ModuleSetting _rightSetting;
        [SerializeField, Space]
        private GameObject _rightGuideObject;
        [SerializeField]
        private TMP_Text _guideText;
        [SerializeField]
        private Button _guideApplyButton;
        [SerializeField]
        private TMP_Text _guideApplyText;
        [SerializeField]
        private Button _guideCancelButton;
        [SerializeField]
        private TMP_Text _guideCancelText;

        /// <summary>
        /// True when the slide toggle is on; every check then requires the right panel as well as
        /// the left.
        /// </summary>
        private bool isDual => _settingTypeToggle.isOn;

        private void Start()
        {
            _settingTypeToggle.onValueChanged.AddListener(OnSettingTypeToggleValueChanged);
            _pairToggle.onValueChanged.AddListener(OnPairClick);
            _unpairToggle.onValueChanged.AddListener(OnUnpairClick);
            _resetButton.onClick.AddListener(OnResetClick);

            _leftSetting.onStatusChanged.AddListener(OnLeftSettingStepChanged);
            _leftSetting.onPortNameChanged.AddListener(_ => RefreshGUI());
            _rightSetting.onStatusChanged.AddListener(OnRightSettingStepChanged);
            _rightSetting.onPortNameChanged.AddListener(_ => RefreshGUI());

            _guideApplyButton.onClick.AddListener(OnGuideApplyClick);
            _guideCancelButton.onClick.AddListener(OnGuideCancelClick);

            // Syncs the controls and the guide, starting at the None step, before any panel event
            // fires.
            RefreshGUI();
            RefreshGuideGUI(ModuleSetting.Status.None);
        }

        private void OnLeftSettingStepChanged(ModuleSetting.Status step)
        {
            RefreshGUI();
            RefreshGuideGUI(step);
        }

        private void OnRightSettingStepChanged(ModuleSetting.Status step)
        {
            RefreshGUI();
        }

        /// <summary>
        /// Pair and unpair are enabled when each active panel reports IsPairExecutable and, in dual
        /// mode, the two port names differ. Reset is enabled when no active panel is in an
        /// executing status. For example, in dual mode with both panels executable and both on the
        /// same port, pair and unpair are disabled.
        /// </summary>
        private void RefreshGUI()
        {
            var executable = _leftSetting.IsPairExecutable();
            var excutableReset = !_leftSetting.IsExecuteStatus();

            if (_settingTypeToggle.isOn)
            {
                executable &= _rightSetting.IsPairExecutable();
                excutableReset &= !_rightSetting.IsExecuteStatus();
            }

            if (isDual && executable)
            {
                executable &= _leftSetting.portName != _rightSetting.portName;
            }

            var textColor = executable ? _enableTextColor : _disableTextColor;

            _pairToggle.interactable = executable;
            _pairText.color = textColor;
            _unpairToggle.interactable = executable;
            _unpairText.color = textColor;
            _resetButton.interactable = excutableReset;
            _resetText.color = excutableReset ? _enableTextColor : _disableTextColor;
        }

        private void OnSettingTypeToggleValueChanged(bool isDual)
        {
            _rightSetting.gameObject.SetActive(isDual);
            _rightGuideObject.SetActive(!isDual);
            RefreshGUI();
        }

        private async void OnPairClick(bool isOn)
        {
            // A user uncheck is undone silently, so the toggle stays on until the flow clears it.
            if (!isOn)
            {
                _pairToggle.SetIsOnWithoutNotify(true);
                return;
            }

            // Dual mode needs both ports chosen; single mode needs only the left one.
            if (string.IsNullOrEmpty(_leftSetting.portName) || isDual && string.IsNullOrEmpty(_rightSetting.portName))
            {
                RefreshGUI();
                // Shows the prompt to choose a device; in single mode this step also clears the
                // pair toggle.
                RefreshGuideGUI(ModuleSetting.Status.PortNotSelect);
                return;
            }

            if (isDual)
            {
                await ExecuteDualPair().ConfigureAwait(false);
            }
            else
            {
                await ExecuteSinglePair().ConfigureAwait(false);
            }
        }

        /// <summary>
        /// Only reads the left module's information; later single-mode steps continue from status
        /// changes through the guide's apply button.
        /// </summary>
        private async Task ExecuteSinglePair()
        {
            await _leftSetting.ShowModuleInformation(false, false);
        }

        /// <summary>
        /// Does nothing unless dual mode is on and a pairing flow is active.
        /// </summary>
        private async Task ExecuteDualPair()
        {
            if (!isDual || !_pairToggle.isOn)
            {
                return;
            }

            // Both calls are made here, so the two reads overlap.
            var tasks = new List<Task>
            {
                _leftSetting.ShowModuleInformation(false, false),
                _rightSetting.ShowModuleInformation(false, false),
            };
            // The wait runs on a thread-pool thread, so the calling thread is not blocked while
            // both reads finish.
            await Task.Run(() => { Task.WaitAll(tasks.ToArray()); });
            // The right panel is paired against the left's module first, then re-read, and only
            // then is the left paired against the right's module. These calls use the argument
            // patterns of the guide's slave step and master step.
            await _rightSetting.ExecutePair(_leftSetting.targetModule, false, true);
            await _rightSetting.ShowModuleInformation(false, false);
            await _leftSetting.ExecutePair(_rightSetting.targetModule, true, true);
            _pairToggle.SetIsOnWithoutNotify(false);
        }

        /// <summary>
        /// Unlike pairing, an uncheck is simply ignored; the toggle is cleared below once the work
        /// finishes.
        /// </summary>
        private async void OnUnpairClick(bool isOn)
        {
            if (!isOn)
            {
                return;
            }

            // results shares indexes with settings, so each outcome is written back to its panel
            // by position.
            var settings = isDual ? new[] { _leftSetting, _rightSetting } : new[] { _leftSetting };
            var results = new bool[settings.Length];
            foreach (var setting in settings)
            {
                setting.status = ModuleSetting.Status.Unpair;
            }

            // Each panel's Unpair runs in turn on one thread-pool thread, with its controller
            // looked up by that panel's port name.
            await Task.Run(() =>
            {
                for (int i = 0; i < settings.Length; i++)
                {
                    results[i] = settings[i].Unpair(settings[i].GetTargetController(settings[i].portName));
                }
            });

            // For example, results {true, false} in dual mode gives a completed left panel and a
            // failed right panel.
            for (int i = 0; i < settings.Length; i++)
            {
                settings[i].status = results[i] ? ModuleSetting.Status.UnpairCompleted : ModuleSetting.Status.UnpairFailed;
            }
            _unpairToggle.SetIsOnWithoutNotify(false);
        }

        private void OnResetClick()
        {
            _leftSetting.status = ModuleSetting.Status.None;
            _rightSetting.status = ModuleSetting.Status.None;
        }

        /// <summary>
        /// Acts only during a pairing flow; it returns the left panel to None, whose guide step
        /// clears the pair toggle.
        /// </summary>
        private void OnGuideCancelClick()
        {
            if (_pairToggle.isOn)
            {
                _leftSetting.status = ModuleSetting.Status.None;
            }
        }

        /// <summary>
        /// Advances the single-mode guide: after GetInfoCompleted it re-reads and pairs with first
        /// flag false, and after SlavePairCompleted it re-reads and pairs with first flag true.
        /// </summary>
        private async void OnGuideApplyClick()
        {
            if (!_pairToggle.isOn)
            {
                return;
            }

            switch (_leftSetting.status)
            {
                case ModuleSetting.Status.GetInfoCompleted:
                    // Saved before the re-read, so pairing targets the module recorded in the
                    // earlier step.
                    var master = _leftSetting.targetModule;
                    await _leftSetting.ShowModuleInformation(true, false);
                    await _leftSetting.ExecutePair(master, false, true).ConfigureAwait(false);
                    break;
                case ModuleSetting.Status.SlavePairCompleted:
                    master = _leftSetting.targetModule;
                    Debug.Log(master.type.ToString());
                    await _leftSetting.ShowModuleInformation(true, true);
                    await _leftSetting.ExecutePair(master, true, true).ConfigureAwait(false);
                    break;
            }
        }

        /// <summary>
        /// In dual mode the guide is only hidden. Otherwise layout, buttons and text are reset to
        /// the centered default first, so each case sets only what differs.
        /// </summary>
        private void RefreshGuideGUI(ModuleSetting.Status step)
        {
            if (isDual)
            {
                _rightGuideObject.SetActive(false);
                return;
            }

            _rightGuideObject.SetActive(true);
            _guideApplyButton.gameObject.SetActive(false);
            _guideCancelButton.gameObject.SetActive(false);
            _guideText.rectTransform.offsetMin = new Vector2(20, 20);
            _guideText.alignment = TextAlignmentOptions.Center;
            _guideText.text = "";

            switch (step)
            {
                case ModuleSetting.Status.None:
                    _pairToggle.SetIsOnWithoutNotify(false);
                    _guideText.text = "블루투스를 PC와 연결해 주세요.";
                    break;
                case ModuleSetting.Status.PortNotSelect:
                    _pairToggle.SetIsOnWithoutNotify(false);
                    _guideText.text = "사용할 장치를 선택 후 다시 시도해 주세요.";
                    break;
                // During pairing, the user swaps in the module meant for slave mode and presses
                // Next; outside pairing, the text only invites checking the module information.
                case ModuleSetting.Status.GetInfoCompleted:
                    if (_pairToggle.isOn)
                    {
                        _guideApplyButton.gameObject.SetActive(true);
                        _guideCancelButton.gameObject.SetActive(true);
                        _guideApplyText.text = "다음";
                        _guideText.rectTransform.offsetMin = new Vector2(60, 20);
                        _guideText.alignment = TextAlignmentOptions.Left;
                        _guideText.text = "마스터 모드로 사용할 블루투스의 정보를 확인했습니다.\r\n\r\n"
                            + "슬레이브 모드로 사용할 블루투스로 바꾸어 장착 후\r\n"
                            + "다음을 눌러주세요.\r\n\r\n\r\n"
                            + "슬레이브 모드 블루투스 정보는 마스터 모드 블루투스 정보를 기준으로 자동 변경 됩니다.\r\n\r\n"
                            + "마스터 모드 : PC 또는 리모컨에 사용\r\n"
                            + "슬레이브 모드 : CPU 또는 로봇에 사용";
                    }
                    else
                    {
                        _guideText.text = "블루투스의 정보를 확인 또는 변경해 보세요.";
                    }
                    break;
                // A failed info read ends a pairing flow; outside one, the text lists connection
                // and port-in-use checks.
                case ModuleSetting.Status.GetInfoFailed:
                    if (_pairToggle.isOn)
                    {
                        _pairToggle.SetIsOnWithoutNotify(false);
                        _guideText.text = "블루투스 페어링을 실패하였습니다.";
                    }
                    else
                    {
                        _guideText.rectTransform.offsetMin = new Vector2(60, 20);
                        _guideText.alignment = TextAlignmentOptions.Left;
                        _guideText.text = "1. 블루투스 연결 상태를 확인해 주세요.\r\n\r\n"
                                        + "2. 포트를 사용 중인지 확인해 주세요.";
                    }
                    break;
                // Master pairing is the last step, so success or failure ends the flow.
                case ModuleSetting.Status.MasterPairCompleted:
                    if (_pairToggle.isOn)
                    {
                        _pairToggle.SetIsOnWithoutNotify(false);
                        _guideText.text = "블루투스의 페어링이 완료되었습니다.";
                    }
                    break;
                case ModuleSetting.Status.MasterPairFailed:
                    if (_pairToggle.isOn)
                    {
                        _pairToggle.SetIsOnWithoutNotify(false);
                    }
                    break;
                // The user swaps back to the first, master module; for a SHENZHEN target the text
                // also asks to mount the slave module and power it on before pressing Next.
                case ModuleSetting.Status.SlavePairCompleted:
                    if (_pairToggle.isOn)
                    {
                        _guideApplyButton.gameObject.SetActive(true);
                        _guideCancelButton.gameObject.SetActive(true);
                        _guideApplyText.text = "다음";
                        _guideText.rectTransform.offsetMin = new Vector2(60, 20);
                        _guideText.alignment = TextAlignmentOptions.Left;
                        if (_leftSetting.targetModule.type == ModuleType.SHENZHEN)
                        {
                            _guideText.text = "슬레이브 모드 설정이 완료되었습니다.\r\n\r\n"
                            + "처음 연결한 마스터 모드 블루투스로 바꾸어 장착하고, 슬레이브 모드 블루투스는 CPU 또는 로봇에 장착한 뒤, 전원을 켠 상태에서 다음을 눌러주세요.\r\n\r\n\r\n"
                            + "마스터 모드: PC 또는 리모컨에 사용\r\n"
                            + "슬레이브 모드: CPU 또는 로봇에 사용";
                        }
                        else
                        {
                            _guideText.text = "슬레이브 모드 설정이 완료되었습니다.\r\n\r\n"
                            + "처음 연결한 마스터 모드 블루투스로 바꾸어 장착 후\r\n"
                            + "다음을 눌러주세요.\r\n\r\n\r\n"
                            + "마스터 모드: PC 또는 리모컨에 사용\r\n"
                            + "슬레이브 모드: CPU 또는 로봇에 사용";
                        }
                    }
                    break;
                case ModuleSetting.Status.SlavePairFailed:
                    if (_pairToggle.isOn)
                    {
                        _pairToggle.SetIsOnWithoutNotify(false);
                        _guideApplyText.text = "확인";
                        _guideText.text = "블루투스 페어링을 실패하였습니다.";
                    }
                    break;
            }
        }
    }
}
