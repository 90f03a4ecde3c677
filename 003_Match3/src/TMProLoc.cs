using UnityEngine;
using TMPro;

[RequireComponent(typeof(TextMeshProUGUI))]
public class TMProLoc : MonoBehaviour
{
    [SerializeField]
    string LocId;

    // Start is called before the first frame update
    void Start()
    {
        // The text is set once at Start; later locale changes are not applied.
        var tmTextComponent = GetComponent<TextMeshProUGUI>();
        tmTextComponent.text = Loc.Get(LocId);
    }
}
