/*
 * Fills one card in the doctors collection and handles its taps. Populate picks the panel sprite
 * from the doctor's color. It then borrows a DoctorRenderContainer from the collection screen's
 * pool to render the doctor's model into a RawImage. If no model results, the container goes
 * straight back and a silhouette is shown. A level above 0 marks the doctor as owned: the card
 * shows the level, equipped border and upgrade arrow, while a locked doctor is tinted black. Taps
 * toggle selection through the collection screen, and the equip and upgrade buttons act only in
 * the states checked below.
 */
using System;
using Match3;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using GameServer;
using UnityEngine.EventSystems;

public class DoctorCard : MonoBehaviour {

	[SerializeField]
	private GameObject avatarSilhouette;
	[SerializeField]
	private TextMeshProUGUI levelLabel;
	[SerializeField]
	private Image bgPanel;
	[SerializeField]
	private GameObject equippedBorder;
	[SerializeField]
	private GameObject selectedButtons;
	[SerializeField]
	private GameObject lockedImage;
	[SerializeField]
	private GameObject upgradeArrow;
	[SerializeField]
	private GameObject newPipImage;

	[SerializeField]
	private RawImage _doctorImage;
	public Canvas cardCanvas;

	private string heroId;
	private bool owned;
	private bool selected;

	/// <summary>
	/// Optional action supplied per Populate; when it is null, the equip button only refreshes the
	/// menu.
	/// </summary>
	private Action equipCmd;
	/// <summary>
	/// Held from Populate until Reset returns it to the pool; null means the card holds no pooled
	/// container.
	/// </summary>
	private DoctorRenderContainer _doctorRenderContainer;

	/// <summary>
	/// A card is reused across Populates, so every visual state is set explicitly in both the owned
	/// and locked branches. Reset is expected before repopulating, since a new container replaces
	/// the reference.
	/// </summary>
	public void Populate( string doctorId, int level, bool equipped,  bool canUpgrade, bool newDoctor, Action equipCmd = null )
	{
		transform.localScale = Vector3.one;
		heroId = doctorId;
		this.equipCmd = equipCmd;

		selected = false;

		// Each CandyColor maps to a fixed panel sprite name in the GUI atlas.
		switch( GameServerManager.Tuning.doctors.Doctors[doctorId].Color ) {
			case CandyColor.Blue:
				bgPanel.sprite = SpriteAtlasManagerBehaviour
					.GetSprite( "ui_doctor_panelC", SpriteAtlasManagerBehaviour.AtlasType.GUI );
				break;
			case CandyColor.Green:
				bgPanel.sprite = SpriteAtlasManagerBehaviour
					.GetSprite( "ui_doctor_panelA", SpriteAtlasManagerBehaviour.AtlasType.GUI );
				break;
			case CandyColor.Red:
				bgPanel.sprite = SpriteAtlasManagerBehaviour
					.GetSprite( "ui_doctor_panelE", SpriteAtlasManagerBehaviour.AtlasType.GUI );
				break;
			case CandyColor.Yellow:
				bgPanel.sprite = SpriteAtlasManagerBehaviour
					.GetSprite( "ui_doctor_panelB", SpriteAtlasManagerBehaviour.AtlasType.GUI );
				break;
			case CandyColor.Purple:
				bgPanel.sprite = SpriteAtlasManagerBehaviour
					.GetSprite( "ui_doctor_panelD", SpriteAtlasManagerBehaviour.AtlasType.GUI );
				break;
			default:
				Debug.Log( "Invalid ColorType for Hero " + doctorId );
				// Returning here skips the render and state updates, so the card keeps whatever
				// model, level and lock visuals an earlier Populate left, though heroId is already
				// replaced.
				return;
		}

		_doctorRenderContainer = MenuSystem.Menu<DoctorsCollectionScreen>.Instance.doctorRenderContainerPool.GetObject()
			.GetComponent<DoctorRenderContainer>();
		_doctorRenderContainer.SetCameraSize( 0.4f );
		_doctorRenderContainer.CreateDoctorModel( doctorId, "head_JNT" );

		// With no model, the container is returned at once and the field cleared, so a later Reset
		// cannot return it a second time.
		if( _doctorRenderContainer.HasModel() ) {
			_doctorImage.texture = _doctorRenderContainer.renderTexture;
			_doctorImage.gameObject.SetActive( true );
			avatarSilhouette.SetActive( false );
			_doctorImage.gameObject.SetActive( true );
		} else {
			MenuSystem.Menu<DoctorsCollectionScreen>.Instance.doctorRenderContainerPool
				.ReturnObject( _doctorRenderContainer.gameObject );
			_doctorRenderContainer = null;
			_doctorImage.texture = null;
			_doctorImage.gameObject.SetActive( false );
			avatarSilhouette.SetActive( true );
		}

		if( level > 0 ) {
			owned = true;
			// The RawImage color tints the rendered texture: white shows the model as rendered,
			// and black in the locked branch turns it into a dark shape.
			_doctorImage.color = Color.white;
			lockedImage.SetActive( false );
			levelLabel.text = "Level " + level;
			equippedBorder.SetActive( equipped );
			upgradeArrow.SetActive( canUpgrade );
		} else {
			owned = false;
			_doctorImage.color = Color.black;
			levelLabel.text = "";
			lockedImage.SetActive( true );
			equippedBorder.SetActive( false );
			// Locked cards hide the action buttons, because OnDoctorPressed never selects an
			// unowned card.
			selectedButtons.SetActive( false );
			upgradeArrow.SetActive( false );
		}

		newPipImage.SetActive( newDoctor );
	}

	/// <summary>
	/// Gives the borrowed render container back to the pool and drops the texture reference.
	/// </summary>
	public void Reset() {
		if( _doctorRenderContainer != null ) {
			_doctorImage.texture = null;
			MenuSystem.Menu<DoctorsCollectionScreen>.Instance.doctorRenderContainerPool.ReturnObject( _doctorRenderContainer.gameObject );
		}
	}

	public void OnDoctorPressed() {
		if( owned ) {
			Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonGenMed.Play();
			// Selecting shows the buttons and raises the card's canvas to sorting order 15 so they
			// draw above neighbouring cards. The screen records this card as the selected one.
			selected = !selected;
			if( selected ) {
				selectedButtons.SetActive( selected );
				cardCanvas.overrideSorting = true;
				cardCanvas.sortingOrder = 15;
				MenuSystem.Menu<DoctorsCollectionScreen>.Instance.SetSelectedDoctor( this );
			} else {
				// A second tap routes deselection through the screen rather than calling Deselect
				// directly.
				MenuSystem.Menu<DoctorsCollectionScreen>.Instance.DeselectActiveDoctor();
			}
		} else {
			Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonLocked.Play();
		}
	}

	public void Deselect() {
		selected = false;
		selectedButtons.SetActive( selected );
		// Turning overrideSorting off drops the card back to its parent's draw order; the
		// sortingOrder value is left as it was.
		cardCanvas.overrideSorting = false;
	}

	public void OnEquipButtonPressed() {
		if( equipCmd != null ) {
			Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonConfirm.Play();
			equipCmd();
		}
		// The menu is refreshed even when no equip action was given.
		MenuSystem.Menu<DoctorsCollectionScreen>.Instance.RefreshMenu();
	}

	public void OnUpgradeButtonPressed() {
		// Upgrading is offered only from the selected state, so a stray press on an unselected
		// card does nothing.
		if (selected) {
			Singleton<AudioManager>.Instance.Events.interfaceButtons.buttonGenSmall.Play();
			DoctorProfilePopupScreen.Show (heroId);
		}
	}
}
