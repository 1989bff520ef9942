/*
 * Connects a show button and a dismiss button to a DialogBase, registering both listeners once in
 * Start.
 */
using DormeTix.Unity.Engine.UI;
using UnityEngine;
using UnityEngine.UI;

public class PopupDemo : MonoBehaviour
{
    [SerializeField] private Button _showButton;
    [SerializeField] private Button _dismissButton;
    [SerializeField] private DialogBase _dialog;

    void Start()
    {
        _showButton.onClick.AddListener(OnShow);
        _dismissButton.onClick.AddListener(OnDismiss);
    }

    private void OnShow()
    {
        _dialog.Show();
    }

    private void OnDismiss()
    {
        _dialog.Dismiss();
    }
}
