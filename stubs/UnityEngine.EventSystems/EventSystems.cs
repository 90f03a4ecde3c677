// Stand-in for UnityEngine.EventSystems (the base of Unity's UI components, and the pointer events
// that its input module sends), which no registry serves. No input module runs here: whoever
// drives a pointer (a test, the host) fills a PointerEventData and calls the handler it means.
// Called members only.

namespace UnityEngine.EventSystems
{
    public abstract class UIBehaviour : MonoBehaviour
    {
        protected virtual void Awake()
        {
        }

        public virtual bool IsActive()
        {
            return isActiveAndEnabled;
        }
    }

    public class PointerEventData
    {
        /// <summary>The pointer's screen position.</summary>
        public Vector2 position { get; set; }

        /// <summary>The object being dragged, or null.</summary>
        public GameObject pointerDrag { get; set; }
    }

    public interface IPointerEnterHandler
    {
        void OnPointerEnter(PointerEventData eventData);
    }

    public interface IPointerExitHandler
    {
        void OnPointerExit(PointerEventData eventData);
    }

    public interface IPointerDownHandler
    {
        void OnPointerDown(PointerEventData eventData);
    }

    public interface IPointerUpHandler
    {
        void OnPointerUp(PointerEventData eventData);
    }

    public interface IPointerClickHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public interface IBeginDragHandler
    {
        void OnBeginDrag(PointerEventData eventData);
    }

    public interface IDragHandler
    {
        void OnDrag(PointerEventData eventData);
    }

    public interface IEndDragHandler
    {
        void OnEndDrag(PointerEventData eventData);
    }

    public interface IDropHandler
    {
        void OnDrop(PointerEventData eventData);
    }
}
