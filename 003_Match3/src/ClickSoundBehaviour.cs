/*
 * Plays the attached FMOD emitter each time the required Button is clicked.
 */
using UnityEngine;
using UnityEngine.UI;

[RequireComponent(typeof(Button))]
public class ClickSoundBehaviour : SelectableSoundBehaviour {
    protected override void OnAwake() {
        GetComponent<Button>().onClick.AddListener(PlaySound);
    }
}
