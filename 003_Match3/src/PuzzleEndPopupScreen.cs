/*
 * Shows the win popup at the end of a puzzle. Show opens it, and SetupScreen plays the success
 * sounds and fills the localized title and body. The first-win reward group and a count such as x2
 * appear only when the token count is above zero. Every close runs the stored close action, if
 * set, and plays the close sound.
 */
using System;
using Match3;
using MenuSystem;
using TMPro;
using UnityEngine;

public class PuzzleEndPopupScreen : GamePopup<PuzzleEndPopupScreen>
{
	[SerializeField] private TMP_Text _titleText;
	[SerializeField] private TMP_Text _messageText;
	[SerializeField] private GameObject _firstWinRewardsGroup;
	[SerializeField] private TMP_Text _gachaTokenCountText;

	private Action _onCloseAction;

	/// <summary>
	/// The editor preview uses a count of 3 so the reward group is visible.
	/// </summary>
	protected override void OnEditorOpenAsRoot()
	{
		base.OnEditorOpenAsRoot();

		SetupScreen(3);
	}

	public static void Show(int gachaTokenCount)
	{
		Open().SetupScreen(gachaTokenCount);
	}

	/// <summary>
	/// Clears any earlier close action, so SetOnCloseAction only takes effect when called after
	/// Show.
	/// </summary>
	private void SetupScreen(int gachaTokenCount)
	{
		_onCloseAction = null;

		Singleton<AudioManager>.Instance.Events.presentation.levelCompleteSuccessPopup.Play();
		Singleton<AudioManager>.Instance.Events.presentation.youDidItVoice.Play();

		_titleText.text = Loc.Get("PUZZLE_END_WIN_TITLE");

		if (gachaTokenCount > 0)
		{
			_firstWinRewardsGroup.SetActive(true);
			_messageText.text = Loc.Get("PUZZLE_END_WIN_BODY") + "\n" + Loc.Get("PUZZLE_END_FIRST_WIN_REWARDS");
			_gachaTokenCountText.text = "x" + gachaTokenCount;
		}
		else
		{
			_firstWinRewardsGroup.SetActive(false);
			_messageText.text = Loc.Get("PUZZLE_END_WIN_BODY");
		}
	}

	public static void SetOnCloseAction(Action action)
	{
		Instance._onCloseAction = action;
	}

	protected override void OnOpen()
	{
		base.OnOpen();

		Singleton<AudioManager>.Instance.Events.hubScreen.popUpOpenHud.Play();
	}

	protected override void OnClose()
	{
		base.OnClose();

		if (_onCloseAction != null)
		{
			_onCloseAction();
		}

		Singleton<AudioManager>.Instance.Events.hubScreen.popUpCloseHud.Play();
	}

	public override void OnBackPressed()
	{
		Close();
	}

	protected override void OnCloseButtonClicked()
	{
		Close();
	}

	protected override void OnOkButtonClicked()
	{
		Close();
	}

	/// <summary>
	/// The No button does nothing on this popup.
	/// </summary>
	protected override void OnNoButtonClicked()
	{
	}
}
