/*
 * Keeps a canvas scaler matching height when the screen is wider than the reference resolution and
 * matching width otherwise, recomputed before each base Awake and Update, in edit mode too.
 */
using UnityEngine;
using UnityEngine.UI;

[ExecuteInEditMode]
public class ConstantAspectCanvasScaler : CanvasScaler {
    void UpdateMatchWidthOrHeight () {
        var screenAR = (float)Screen.width / Screen.height;
        var referenceAR = referenceResolution.x / referenceResolution.y;

        matchWidthOrHeight = screenAR > referenceAR ? 1f : 0;
    }

    protected override void Awake () {
        UpdateMatchWidthOrHeight();
        base.Awake();
    }

    protected override void Update () {
        UpdateMatchWidthOrHeight();
        base.Update();
    }
}
