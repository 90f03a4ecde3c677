/*
 * Plays the inherited sound on every toggle change, whether switched on or off, through a listener
 * added in OnAwake.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Toggle))]
public class ToggleSoundBehaviour : SelectableSoundBehaviour
{
    protected override void OnAwake()
    {
        GetComponent<Toggle>().onValueChanged.AddListener((isOn) => {
            PlaySound();
        });
    }
}
