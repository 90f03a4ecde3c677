using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

/// <summary>
/// Detects a Left Click over a gameObject with a TextMeshProGUI Component.
/// Looks for a link[https://www.google.com/] tag  on that TextMeshProGUI text field
/// and if found opens that link.
/// </summary>
[RequireComponent(typeof(TextMeshProUGUI))]
public class OpenHyperlinks : MonoBehaviour, IPointerClickHandler {
    /// <summary>
    /// Null is expected for a Screen Space Overlay canvas; other canvas modes need SetCamera first.
    /// </summary>
    private Camera cam;

    public void SetCamera(Camera cam) {
        this.cam = cam;
    }

    public void OnPointerClick(PointerEventData eventData) {
        var tmp = GetComponent<TextMeshProUGUI>();

        // Uses the current mouse position rather than the event's position, so touch input is not
        // covered; returns -1 when no link is hit.
        int linkIndex = TMP_TextUtilities.FindIntersectingLink(tmp,
                             Input.mousePosition, cam);
        if(linkIndex != -1) { // was a link clicked?
            TMP_LinkInfo linkInfo = tmp.textInfo.linkInfo[linkIndex];

            // open the link id as a url, which is the metadata we added in the text field
            Application.OpenURL(linkInfo.GetLinkID());
        }
    }
}
