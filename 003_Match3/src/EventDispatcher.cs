using System;
using UnityEngine;

/// <summary>
/// Relays Unity message callbacks to subscribers, letting other objects react to this GameObject's
/// input, physics and lifetime without their own component on it.
/// </summary>
public class EventDispatcher : MonoBehaviour {

    /// <summary>
    /// Each relay checks for null first because invoking an event with no subscribers would throw.
    /// </summary>
    private void OnMouseDrag() {
        if(onMouseDrag != null) {
            // pass OnMouse events to connected objects
            onMouseDrag();
        }
    }

    public event Action onMouseDrag;

    private void OnMouseDown() {
        if(onMouseDown != null) {
            // pass OnMouse events to connected objects
            onMouseDown();
        }
    }

    public event Action onMouseDown;

    private void OnMouseUp() {
        if(onMouseUp != null) {
            // pass OnMouse events to connected objects
            onMouseUp();
        }
    }

    public event Action onMouseUp;

    private void OnMouseEnter() {
        if(onMouseEnter != null) {
            // pass OnMouse events to connected objects
            onMouseEnter();
        }
    }

    public event Action onMouseEnter;

    private void OnMouseExit() {
        if(onMouseExit != null) {
            // pass OnMouse events to connected objects
            onMouseExit();
        }
    }

    public event Action onMouseExit;

    /// <summary>
    /// The 2D and 3D variants are separate Unity messages; only the one matching this object's
    /// collider type ever fires.
    /// </summary>
    private void OnTriggerStay2D(Collider2D coll) {
        if(onTriggerStay2D != null) {
            // pass OnTrigger events to connected objects
            onTriggerStay2D(coll);
        }
    }

    public event Action<Collider2D> onTriggerStay2D;

    private void OnTriggerEnter2D(Collider2D coll) {
        if(onTriggerEnter2D != null) {
            // pass OnTrigger events to connected objects
            onTriggerEnter2D(coll);
        }
    }

    public event Action<Collider2D> onTriggerEnter2D;

    private void OnTriggerExit2D(Collider2D coll) {
        if(onTriggerExit2D != null) {
            // pass OnTrigger events to connected objects
            onTriggerExit2D(coll);
        }
    }

    public event Action<Collider2D> onTriggerExit2D;

    /// <summary>
    /// Only collision enter is relayed; collision stay and exit are not forwarded.
    /// </summary>
    private void OnCollisionEnter2D(Collision2D coll) {
        if(onCollisionEnter2D != null) {
            // pass OnCollision events to connected objects
            onCollisionEnter2D(coll);
        }
    }

    public event Action<Collision2D> onCollisionEnter2D;

    private void OnTriggerStay(Collider coll) {
        if(onTriggerStay != null) {
            // pass OnTrigger events to connected objects
            onTriggerStay(coll);
        }
    }

    public event Action<Collider> onTriggerStay;

    private void OnTriggerEnter(Collider coll) {
        if(onTriggerEnter != null) {
            // pass OnTrigger events to connected objects
            onTriggerEnter(coll);
        }
    }

    public event Action<Collider> onTriggerEnter;

    private void OnTriggerExit(Collider coll) {
        if(onTriggerExit != null) {
            // pass OnTrigger events to connected objects
            onTriggerExit(coll);
        }
    }

    public event Action<Collider> onTriggerExit;

    private void OnCollisionEnter(Collision coll) {
        if(onCollisionEnter != null) {
            // pass OnCollision events to connected objects
            onCollisionEnter(coll);
        }
    }

    public event Action<Collision> onCollisionEnter;

    /// <summary>
    /// Fires on every disable, including just before destruction, so subscribers may see onDisable
    /// then onDestroy.
    /// </summary>
    private void OnDisable() {
        if(onDisable != null) {
            // pass OnDisable events to connected objects
            onDisable();
        }
    }

    public event Action onDisable;

    /// <summary>
    /// Subscribers should unsubscribe here, since this component is going away.
    /// </summary>
    private void OnDestroy() {
        if(onDestroy != null) {
            // pass OnDestroy events to connected objects
            onDestroy();
        }
    }

    public event Action onDestroy;
}
