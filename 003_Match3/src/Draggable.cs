/*
 * Lets a UI element be reordered by vertical dragging, with a placeholder marking where it will
 * land. Pointer down lifts the element to the menu manager's top canvas and puts the placeholder
 * in its old slot. Dragging moves the placeholder among its parent's active children, and drop
 * zones move it in and out. Ending the drag, or releasing without one, puts the element at the
 * placeholder and hides the placeholder.
 */
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;

[System.Serializable]
public class DraggableTransformUnityEvent : UnityEvent<Draggable, Transform> {
}

public class Draggable : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerDownHandler, IPointerUpHandler {
    Transform originalParent;
    int originalIndex;

    bool returnToOriginal = false;
    public bool constrainVertical = true;

    public DraggableTransformUnityEvent OnDragComplete;
    public DraggableTransformUnityEvent OnDragPositionUpdate;

    Vector3 dragStartObjectPosition;

    [SerializeField]
    private Transform placeholder;
    public void OnBeginDrag (PointerEventData eventData) {
        dragStarted = true;
    }

    public void OnDrag (PointerEventData eventData) {
        int currentSiblingIndex;
        currentSiblingIndex = placeholder.GetSiblingIndex();
        // The x stays at its position from pointer down; only y follows the pointer.
        transform.position = new Vector2(dragStartObjectPosition.x, eventData.position.y);

        var parent = placeholder.parent;
        // After LeavingDropZone the placeholder stays at its original slot until EnteringDropZone
        // clears the flag.
        if (parent != null && !returnToOriginal) {
            // If no active child lies below the pointer, the placeholder moves to the end.
            var newSiblingIndex = parent.childCount;

            // Inactive children never set the insertion point.
            for (var i = 0; i < parent.childCount; i++) {
                var nextChild = parent.GetChild(i);
                if(!nextChild.gameObject.activeInHierarchy) { continue; }

                // The first active child lower than the dragged element sets the slot. The
                // placeholder is itself one of the children, so an index above its current one is
                // reduced by one: with the placeholder at 1 and the element above child 3, the
                // result is 2, just before that child once the placeholder leaves index 1.
                if (transform.position.y > nextChild.position.y) {
                    newSiblingIndex = i;
                    if (currentSiblingIndex >= newSiblingIndex) {
                        break;
                    }
                    newSiblingIndex--;

                    break;
                }
            }
            if (currentSiblingIndex != newSiblingIndex) {
                placeholder.SetSiblingIndex(newSiblingIndex);
                OnDragPositionUpdate.Invoke(this, parent);
            }
        }
    }

    bool dragStarted;
    public void OnEndDrag (PointerEventData eventData) {
        dragStarted = false;
        GetComponent<CanvasGroup>().blocksRaycasts = true;
        // The placeholder's parent and index are read here, before it is moved to the top canvas
        // and hidden below.
        transform.SetParent(placeholder.parent);
        transform.SetSiblingIndex(placeholder.GetSiblingIndex());
        
        var topCanvas = Singleton<MenuSystem.MenuManager>.Instance.GetTopCanvas();
        placeholder.SetParent(topCanvas.transform);
        placeholder.gameObject.SetActive(false);

        OnDragComplete.Invoke(this, transform.parent);
    }

    public void EnteringDropZone (Transform dropZone) {
        returnToOriginal = false;
        placeholder.SetParent(dropZone);
        // Index 1 puts the placeholder second among the drop zone's children.
        placeholder.SetSiblingIndex(1);
    }

    public void LeavingDropZone (Transform dropZone) {
        placeholder.SetParent(originalParent);
        placeholder.SetSiblingIndex(originalIndex);
        returnToOriginal = true;
    }

    public void OnPointerDown (PointerEventData eventData) {
        originalParent = transform.parent;
        originalIndex = transform.GetSiblingIndex();
        returnToOriginal = false;

        dragStartObjectPosition = transform.position;

        placeholder.gameObject.SetActive(true);
        placeholder.SetParent(originalParent);
        placeholder.SetSiblingIndex(originalIndex);

        Canvas topCanvas = Singleton<MenuSystem.MenuManager>.Instance.GetTopCanvas();

        transform.SetParent(topCanvas.transform);
        GetComponent<CanvasGroup>().blocksRaycasts = false;
    }

    public void OnPointerUp (PointerEventData eventData) {
        // OnPointerDown has already lifted the element, so a click without a drag still needs
        // OnEndDrag to put it back.
        if (!dragStarted) {
            OnEndDrag(eventData);
        }
    }
}
