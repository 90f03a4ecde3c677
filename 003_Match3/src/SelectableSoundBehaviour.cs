//Base of any functionality that needs to play a sound when selected
using UnityEngine;

[RequireComponent(typeof(FMODUnity.StudioEventEmitter))]
public abstract class SelectableSoundBehaviour : MonoBehaviour {

    FMODUnity.StudioEventEmitter fmodEvent;

    protected abstract void OnAwake();

    void Awake() {
        fmodEvent = GetComponent<FMODUnity.StudioEventEmitter>();
        OnAwake();
    }

    protected void PlaySound() {
        // Guards against an emitter that was removed or failed to load, even though
        // RequireComponent adds one.
        if( fmodEvent != null ) {
            fmodEvent.Play();
        }
    }
}
