/*
 * Boot scene controller: it spawns the boot manager prefab in Start and, when a BootCompleteEvent
 * arrives, loads the scene named by the boot manager singleton's masterSceneName.
 */
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.SceneManagement;

using GameEvents;
using MenuSystem;

public class BootScreen : MonoBehaviour
{
    [SerializeField]
    private BootManager singletonInstancePrefab;

    void Awake()
    {
        // Subscribed in Awake and removed in OnDestroy, so a destroyed boot screen stays off the
        // event.
        EventManager.AddListener<BootCompleteEvent>(OnBootFlowComplete);

        // Never sleep when on the boot screen
        Screen.sleepTimeout = SleepTimeout.NeverSleep;
    }

    private void OnDestroy()
    {
        EventManager.RemoveListener<BootCompleteEvent>(OnBootFlowComplete);
    }

    private void Start()
    {
        Instantiate(singletonInstancePrefab);
    }

    private void OnBootFlowComplete(BootCompleteEvent e, object target)
    {
        SceneManager.LoadScene(BootManager.Instance.masterSceneName);
    }
}
