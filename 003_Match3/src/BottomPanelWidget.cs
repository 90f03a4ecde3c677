/*
 * Drives a bottom navigation bar of three buttons: saga map, doctors and hospital. A click plays a
 * short punch-scale on the button and marks it selected straight away. The matching screen opens
 * only when that 0.1 s punch completes. Selecting a button swaps it to the dark blue sprite with
 * white text and returns the previous one to the light blue sprite and the remembered text color.
 * selectedButton is the only state shared between clicks and the static Highlight helpers, which
 * mark a button without navigating.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using TMPro;

public class BottomPanelWidget : Singleton<BottomPanelWidget> {
	[SerializeField]
	private Button sagaMapButton;
	[SerializeField]
	private Button doctorsButton;
	[SerializeField]
	private Button hospitalButton;

	private Button selectedButton;
	/// <summary>
	/// Captured once from the saga map button's label, then reused to restore any deselected
	/// button, so all three labels are expected to share this color.
	/// </summary>
	private Color defaultButtonTextColor;

	/// <summary>
	/// Static toggles act on the singleton's GameObject and are skipped while s_InstanceExists is
	/// false.
	/// </summary>
	public static void Show() {
		if (s_InstanceExists) {
			Instance.gameObject.SetActive(true);
		}
	}

	public static void Hide() {
		if (s_InstanceExists) {
			Instance.gameObject.SetActive(false);
		}
	}
	
	protected override void OnAwake() {
		defaultButtonTextColor = sagaMapButton.GetComponentInChildren<TMP_Text>().color;
	}

	/// <summary>
	/// Re-selecting the current button only reapplies its selected look; the old-button restore is
	/// skipped because the button equals selectedButton.
	/// </summary>
	void SetSelectedState( Button button ) {
		button.image.sprite = Tuning.uiVisual.screen.sprites.buttons.darkBlueSprite;
		button.GetComponentInChildren<TMP_Text>().color = Color.white;
		// Deselect the other selected button.
		if( button != selectedButton && selectedButton != null ) {
			selectedButton.image.sprite = Tuning.uiVisual.screen.sprites.buttons.lightBlueSprite;
			selectedButton.GetComponentInChildren<TMP_Text>().color = defaultButtonTextColor;
		}
		selectedButton = button;
	}

	void NavigationButtonClicked( Button button, System.Action cb ) {
		// The screen callback is chained to the tween's completion, while the selection look below
		// is applied without waiting for it.
		button.transform.DOPunchScale( Vector3.one * 0.2f, .100f, 10, 1 ).OnComplete( ( ) => { cb( ); } );
		SetSelectedState( button );
	}

	/// <summary>
	/// Lets other screens sync the highlight when they are opened some other way than through this
	/// bar.
	/// </summary>
	internal static void HighlightSagaMapButton() {
		if( Instance != null ) {
			Instance.SetSelectedState( Instance.sagaMapButton );
		}
	}

	internal static void HighlightDoctorsButton() {
		if( Instance != null ) {
			Instance.SetSelectedState( Instance.doctorsButton );
		}
	}

	public void OnSagaMapButtonClicked() {
		NavigationButtonClicked( sagaMapButton, ( ) => {
			MenuSystem.GameMenu<SagaMapScreen>.Show( );
		} );
	}

	public void OnDoctorsButtonClicked() {
		NavigationButtonClicked( doctorsButton, ( ) => {
			DoctorsCollectionScreen.Show( );
		} );
	}

	public void OnHospitalButtonClicked() {
		NavigationButtonClicked( hospitalButton, ( ) => {
			HospitalScreen.Show( );
		} );
	}
}
