/*
 * Passes drag-hover events from this object to any Draggable component being dragged over it.
 * Entering or leaving hands this object's transform to that Draggable, and dropping only logs a
 * message.
 */
using UnityEngine;
using UnityEngine.EventSystems;

public class DropZone : MonoBehaviour, IDropHandler, IPointerEnterHandler, IPointerExitHandler {
    #region IPointerEnterHandler implementation

    public void OnPointerEnter(PointerEventData eventData) {
        // Plain hovering without a drag leaves pointerDrag null, so these mouse-overs are ignored.
        if(eventData.pointerDrag == null)
            return;
        Debug.Log("OnPointerEnter");
        // Dragged objects without a Draggable component are skipped.
        Draggable d = eventData.pointerDrag.GetComponent<Draggable>();
        if(d != null) {
            d.EnteringDropZone(this.transform);
        }
    }

    #endregion

    #region IPointerExitHandler implementation

    public void OnPointerExit(PointerEventData eventData) {
        if(eventData.pointerDrag == null)
            return;
        Debug.Log("OnPointerExit");
        Draggable d = eventData.pointerDrag.GetComponent<Draggable>();
        if((d != null)) {
            d.LeavingDropZone(this.transform);
        }
    }
    #endregion

    #region IDropHandler implementation

    public void OnDrop(PointerEventData eventData) {
        Debug.Log(eventData.pointerDrag.name + " was dropped on " + gameObject.name);
    }
    #endregion
}
