/*
 * Runs a step-through speech dialog between doctors. Show takes a list of entries: a three-item
 * entry gives speaker id, emote id and text, and any other entry uses only its first item as text.
 * On request, Show also switches the music parameter "GameStates" to 3 and remembers the previous
 * value for Close to restore. Each step updates the name, emote sprite and background when the
 * speaker or emote changes, and mirrors the layout when the speaker changes so that alternating
 * speakers face each other. While doAnimate is set, each step also replays the bubble pop and
 * locks input for 0.5 s. Continue advances and closes after the last entry; Skip closes at once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using GameServer;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Archon.SwissArmyLib.Coroutines;

public class DoctorDialog : MonoBehaviour {

	[SerializeField]
	private RectTransform dialog;
	[SerializeField]
	private TextMeshProUGUI description;
	[SerializeField]
	private Image doctorBackgroundImage;
	[SerializeField]
	private Image doctorImage;
	[SerializeField]
	private TextMeshProUGUI characterName;
	[SerializeField]
	private GameObject chatBubbleGO;
	[SerializeField]
	private float chatBubbleScaleStart = 0.9f;
	[SerializeField]
	private float chatBubbleScaleTime = 0.25f;

	[SerializeField]
	private Transform speechBubbleImg;
	[SerializeField]
	private Button tapButton;
	[SerializeField]
	private GameObject tapTextGO;
	[SerializeField]
	private GameObject continueButton;
	[SerializeField]
	private GameObject skipButton;

	private List<List<string>> descriptions;
	private int descIndex;
	/// <summary>
	/// True while the portrait and dialog are in their unflipped layout; each flip toggles it, so
	/// Show can undo an odd number of flips.
	/// </summary>
	private bool isLeftDoctor = true;

	private Tweener chatBubbleTweener;
	private Action onCloseAction;

	private string doctorId;
	private string emote;

	private bool showContinueBtn;

	protected bool doAnimate = true;
	/// <summary>
	/// Null means this dialog did not change the music, so Close leaves it alone.
	/// </summary>
	private float? masterMusicPrevGameState;

	/// <summary>
	/// Close does not clear descriptions, so this stays true after closing until Reset or the next
	/// Show.
	/// </summary>
	public bool IsActive() {
		return descriptions != null && descriptions.Count > 0;
	}

	public virtual void Reset() {
		onCloseAction = null;
		descriptions = null;
		descIndex = 0;
	}

	public void Show( List<List<string>> descriptions, bool showContinueButton, Action onClose, bool playCinematicAudio = true ) {
		// Clears the previous close callback and restarts at the first entry.
		Reset();
		if( playCinematicAudio ) {
			masterMusicPrevGameState = Singleton<AudioManager>.Instance.Events.music.masterMusic.GetParameter(
				"GameStates");
			Singleton<AudioManager>.Instance.Events.music.masterMusic.SetParameter( "GameStates", 3 );
		} else {
			masterMusicPrevGameState = null;
		}
		
		this.descriptions = descriptions;
		showContinueBtn = showContinueButton;
		continueButton.SetActive( showContinueBtn );
		if( skipButton != null ) {
			// Skip is offered only when there is more than one entry to skip.
			skipButton.SetActive( descriptions.Count > 1 );
		}

		onCloseAction = onClose;

		if( chatBubbleGO != null ) {
			chatBubbleGO.transform.localScale = Vector3.one;
		}

		chatBubbleTweener = null;

		// An empty id means no speaker is shown yet, so the first entry always loads its visuals
		// and never triggers a flip.
		doctorId = String.Empty;
		if( !isLeftDoctor ) {
			doctorImage.rectTransform.Rotate( new Vector3( 0, 180f, 0 ) );
			RectTransformUtility.FlipLayoutOnAxis( dialog, 0, true, true );
			isLeftDoctor = true;
		}

		SetDescription();
		// With a continue button, the full-screen tap is disabled, so only the button advances.
		if( tapButton != null ) {
			tapButton.enabled = !showContinueBtn;
		}
	}

	IEnumerator ManageButtonState() {
		
		// Locks the tap area, tap hint and continue button for 0.5 s, then restores the tap area's
		// previous state. The hint comes back only when no continue button is used.
		bool prevButtonState = tapButton.interactable;
		tapButton.interactable = false;

		bool prevTextState = tapTextGO.activeSelf;
		tapTextGO.SetActive( false );

		continueButton.SetActive( false );

		float delay = 0.5f;
		yield return BetterCoroutines.WaitForSeconds( delay );
		tapButton.interactable = prevButtonState;
		tapTextGO.SetActive( prevTextState && !showContinueBtn );
		continueButton.SetActive( showContinueBtn );

		if( showContinueBtn ) {
			// From() makes the continue button grow from scale 0 to its current scale.
			continueButton.transform.DOScale( 0f, 0.15f ).From();
		}
	}
	
	private void SetDescription() {

		string descId = null;
		string emoteId = null;
		string descString = null;

		if( descriptions[descIndex].Count == 3 ) {
			descId = descriptions[descIndex][0];
			emoteId = descriptions[descIndex][1];
			descString = descriptions[descIndex][2];

			// Visuals reload only when the speaker or emote differs; a text-only entry keeps the
			// previous speaker's look.
			if( doctorId != descId || emote != emoteId ) {
				DoctorsTuningData.DoctorDef doctorDef = GameServerManager.Tuning.doctors.Doctors[ descId ];

				if( characterName != null ) {
					characterName.text = doctorDef.Name;
				}

				if( doctorImage != null ) {
					doctorImage.sprite = SpriteAtlasManagerBehaviour.GetSprite( 
						"Emote_" + descId + "_" + emoteId, 
						SpriteAtlasManagerBehaviour.AtlasType.GUI );
				}
				
				if( doctorBackgroundImage != null ) {
					doctorBackgroundImage.sprite = UILookUp.GetBGSpriteFor( doctorDef.Color );
				}

				// Example with entries by A, A, B, A: the first sets A without flipping, the
				// second changes nothing, the third flips to B and the fourth flips back.
				if( doctorId != String.Empty && doctorId != descId ) {
					doctorImage.rectTransform.Rotate( new Vector3( 0, 180f, 0 ) );
					RectTransformUtility.FlipLayoutOnAxis( dialog, 0, true, true );
					isLeftDoctor = !isLeftDoctor;
				}

				this.doctorId = descId;
				this.emote = emoteId;
			}
		} else {
			descString = descriptions[descIndex][0];
		}

		description.text = descString;

		if( doAnimate ) {
			// The tweener is built once per Show with auto-kill off, so Restart can replay the pop
			// from 0.9 scale for every entry.
			if( null == chatBubbleTweener ) {
				chatBubbleTweener = chatBubbleGO.transform
					.DOScale( chatBubbleScaleStart, chatBubbleScaleTime )
					.SetEase( Ease.OutBack )
					.From()
					.SetAutoKill( false );
			}

			chatBubbleTweener.Restart();

			// Driven on the Update loop, so the 0.5 s delay follows frame updates.
			BetterCoroutines.Start( ManageButtonState(), Archon.SwissArmyLib.Utils.UpdateLoop.Update );
		}
	}

	public void OnClickContinue() {
		// Example with 3 entries: taps raise descIndex to 1 and 2, and the third tap makes it 3,
		// which is not below Count, so the dialog closes.
		descIndex++;
		Singleton<AudioManager>.Instance.Events.interfaceButtons.tapToContinue.Play();
		if( descIndex < descriptions.Count ) {
			SetDescription();
		} else {
			Close();
		}
	}

	public void OnClickSkip() {
		Singleton<AudioManager>.Instance.Events.interfaceButtons.tapToContinue.Play();
		Close();
	}

	public virtual void Close() {
		if( onCloseAction != null ) {
			// The close callback runs before the music parameter is restored.
			onCloseAction();
		}

		if( masterMusicPrevGameState.HasValue ) {
			Singleton<AudioManager>.Instance.Events.music.masterMusic.SetParameter( "GameStates", masterMusicPrevGameState.Value );
			masterMusicPrevGameState = null;
		}
	}
}
