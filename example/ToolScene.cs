using System;
using System.Collections.Generic;
using System.Linq;
using DormeTix.Unity.Engine.IO;
using DormeTix.Unity.Engine.UI;
using Galbetro.Tool.Bluetooth;
using Galbetro.Tool.UI;
using StandIn;
using StandIn.Devices;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Example
{
    /// <summary>
    /// The Bluetooth module tool: a UsbSerial, the ModularSetting with its toggles, buttons, texts and guide, and a
    /// ModuleSetting on each side. The given stand-in modules are plugged into USB ports first.
    /// </summary>
    public static class ToolScene
    {
        public static readonly List<UsbPort> ports = new List<UsbPort>();
        private static readonly List<BluetoothModule> spares = new List<BluetoothModule>();

        public static ModularSetting Build(params string[] moduleTypes)
        {
            foreach (string type in moduleTypes)
                ports.Add(UsbPort.Plug(BluetoothModule.Create(type)));
            Player.describe = Scene.Describe;

            GameObject canvas = new GameObject("Canvas");
            canvas.SetActive(false);
            Scene.Object("UsbSerial", canvas, typeof(UsbSerial));
            GameObject root = Scene.Object("ModularSetting", canvas);
            SlideToggle settingType = Scene.Slide("SettingType", root);
            Toggle pair = Scene.Toggle("Pair", root, "페어링");
            Toggle unpair = Scene.Toggle("Unpair", root, "페어링 해제");
            Button reset = Scene.Button("Reset", root, "초기화");
            ModuleSetting left = Side("Left", root), right = Side("Right", root);
            right.gameObject.SetActive(false);
            GameObject guide = Scene.Object("Guide", root);
            TMP_Text guideText = Scene.Text("GuideText", guide);
            Button next = Scene.Button("Guide.Next", guide, "다음"), cancel = Scene.Button("Guide.Cancel", guide, "취소");

            ModularSetting tool = root.AddComponent<ModularSetting>()
                .Set("_settingTypeToggle", settingType)
                .Set("_pairToggle", pair).Set("_pairText", Scene.Label(pair))
                .Set("_unpairToggle", unpair).Set("_unpairText", Scene.Label(unpair))
                .Set("_resetButton", reset).Set("_resetText", Scene.Label(reset))
                .Set("_disableTextColor", UIDefine.COLOR_GRAY_100)
                .Set("_leftSetting", left).Set("_rightSetting", right)
                .Set("_rightGuideObject", guide).Set("_guideText", guideText)
                .Set("_guideApplyButton", next).Set("_guideApplyText", Scene.Label(next))
                .Set("_guideCancelButton", cancel).Set("_guideCancelText", Scene.Label(cancel));
            canvas.SetActive(true);
            return tool;
        }

        private static ModuleSetting Side(string side, GameObject parent)
        {
            GameObject root = Scene.Object(side, parent);
            string p = side + ".";
            PortDropdown port = Scene.Add<PortDropdown>(p + "Port", root);
            port.Set("m_CaptionText", Scene.Text(p + "PortCaption", port.gameObject))
                .Set("m_Placeholder", Scene.Text(p + "PortPlaceholder", port.gameObject, "포트 선택"))
                .Set("m_Value", -1);
            Button check = Scene.Button(p + "Check", root, "확인");
            GameObject progress = Scene.Object(p + "Progress", root);
            GameObject info = Scene.Object(p + "Info", root);

            TMP_InputField name = Scene.Add<TMP_InputField>(p + "Name", info);
            Toggle nameEdit = Scene.Object(p + "NameEdit", info, typeof(Image)).AddComponent<Toggle>();
            TMP_Dropdown baud = Scene.Add<TMP_Dropdown>(p + "Baud", info);
            baud.Set("m_CaptionText", Scene.Text(p + "BaudCaption", baud.gameObject));
            baud.options.AddRange(new[] { "9600", "19200", "57600", "115200" }.Select(o => new TMP_Dropdown.OptionData(o)));
            TMP_InputField pin = Scene.Add<TMP_InputField>(p + "Pin", info);
            Toggle pinEdit = Scene.Object(p + "PinEdit", info, typeof(Image)).AddComponent<Toggle>();
            Button reset = Scene.Button(p + "Reset", info, "초기화");
            reset.gameObject.AddComponent<ButtonEffect>().Set("_colorAnimation", reset.GetComponent<ColorAnimation>());
            name.interactable = pin.interactable = false;

            return root.AddComponent<ModuleSetting>()
                .Set("_moduleInfoObject", info).Set("_progressObject", progress)
                .Set("_progressImage", Scene.Add<Image>(p + "ProgressImage", progress))
                .Set("_messageText", Scene.Text(p + "Message", progress))
                .Set("_portDropdown", port).Set("_checkButton", check).Set("_checkText", Scene.Label(check))
                .Set("_modelText", Scene.Text(p + "Model", info))
                .Set("_nameInputField", name).Set("_nameEditToggle", nameEdit).Set("_nameEditImage", nameEdit.GetComponent<Image>())
                .Set("_addressText", Scene.Text(p + "Address", info))
                .Set("_baudrateDropdown", baud)
                .Set("_pinObjects", new[] { pin.gameObject, pinEdit.gameObject })
                .Set("_pinInputField", pin).Set("_pinEditToggle", pinEdit).Set("_pinEditImage", pinEdit.GetComponent<Image>())
                .Set("_editSprite", new Sprite { name = "Edit" }).Set("_cancelSprite", new Sprite { name = "Cancel" })
                .Set("_applyButton", Scene.Button(p + "Apply", info, "적용"))
                .Set("_cancelButton", Scene.Button(p + "Cancel", info, "취소"))
                .Set("_resetButton", reset)
                .Set("_resetToggle", Scene.Slide(p + "ResetToggle", info));
        }

        /// <summary>Swaps the module on a port (number, /dev or COM name): the one pulled out lies aside and is plugged again for its type.</summary>
        public static bool Plug(string port, string type)
        {
            UsbPort target = ports.FirstOrDefault(p => port == p.Number.ToString() || port == p.DevicePath || port == p.ComName);
            if (target == null)
                return false;
            BluetoothModule module = null;
            if (type != "none")
            {
                module = spares.FirstOrDefault(m => m.GetType().Name.StartsWith(type, StringComparison.OrdinalIgnoreCase));
                try
                {
                    module = module ?? BluetoothModule.Create(type);
                }
                catch (ArgumentException)
                {
                    return false;
                }
                spares.Remove(module);
            }
            if (target.Module != null)
                spares.Add(target.Module);
            target.Module = module;
            return true;
        }

        public static void Unplug()
        {
            foreach (UsbPort port in ports)
                port.Dispose();
            ports.Clear();
            spares.Clear();
        }
    }
}
