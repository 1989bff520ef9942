/*
 * Loads or unloads a prefab group through PrefabLoader, with both buttons using the input field's
 * text as the path.
 */
using DormeTix.Unity.Engine;
using UnityEngine;
using UnityEngine.UI;

public class PrefabLoaderDemo : MonoBehaviour
{
    [SerializeField] private Button _loadButton;
    [SerializeField] private Button _unloadButton;
    [SerializeField] private InputField _pathInputField;

    private void Start()
    {
        _loadButton.onClick.AddListener(OnLoad);
        _unloadButton.onClick.AddListener(OnUnload);
    }

    private void OnLoad()
    {
        // The async call is started without being awaited, so the click handler returns at once.
        PrefabLoader.LoadGroupAsync(_pathInputField.text);
    }

    private void OnUnload()
    {
        PrefabLoader.UnloadGruopAsync(_pathInputField.text);
    }
}
