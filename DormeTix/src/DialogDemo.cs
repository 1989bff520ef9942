/*
 * Wires two buttons to a DialogBase: the first shows it and the second dismisses it, with both
 * listeners registered once in Start.
 */
using DormeTix.Unity.Engine.UI;
using UnityEngine;
using UnityEngine.UI;

public class DialogDemo : MonoBehaviour
{
    [SerializeField] private Button _button1;
    [SerializeField] private Button _button2;
    [SerializeField] private DialogBase _base;

    void Start()
    {
        _button1.onClick.AddListener(OnOpen);
        _button2.onClick.AddListener(OnDismiss);
    }

    private void OnOpen()
    {
        _base.Show();
    }

    private void OnDismiss()
    {
        _base.Dismiss();
    }
}
