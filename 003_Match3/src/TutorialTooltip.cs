/*
 * Shows a doctor dialog without its animation at a given local position with a pop-up sound; Close
 * hides the object before the base close, and Reset returns it to the origin.
 */
using System.Collections.Generic;
using UnityEngine;

public class TutorialTooltip : DoctorDialog {
    public void Show (List<List<string>> descriptions, Vector3 position, bool showOkButton = false, System.Action onClose = null) {
        doAnimate = false;
        AudioManager.Instance.Events.hubScreen.toolTipPopUpHud.Play();
        base.Show(descriptions, showOkButton, onClose, false);
        transform.localPosition = position;
        gameObject.SetActive(true);
    }

    public override void Close () {
        gameObject.SetActive(false);
        
        base.Close();
    }

    public override void Reset () {
        base.Reset();
        transform.localPosition = Vector3.zero;
    }
}
