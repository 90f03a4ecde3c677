/*
 * Shows the player's name from game state and lets it be edited in place: clicking the name opens
 * a focused input field holding the current name, and finishing the edit hides the field and sends
 * an UpdatePlayerName command.
 */
using MenuSystem;
using TMPro;
using UnityEngine;

public class UserInfoWidget : GameMenuWidget {
    [SerializeField] TextMeshProUGUI playerNameText;
    [SerializeField] TMP_InputField playerNameInputField;

    protected override void OnFirstOpen () {
        playerNameInputField.gameObject.SetActive(false);
    }

    /// <summary>
    /// The name is re-read from game state every time the widget opens or its menu is refreshed.
    /// </summary>
    protected override void OnOpen () {
        playerNameText.SetText(gamestate.User.GetName());
    }

    protected override void OnRefresh () {
        playerNameText.SetText(gamestate.User.GetName());
    }

    protected override void OnClose () {
    }

    public void OnClickPlayerName() {
        playerNameInputField.gameObject.SetActive(true);
        playerNameInputField.text = gamestate.User.GetName();
        playerNameInputField.ActivateInputField();
    }

    public void OnPlayerNameEditComplete() {
        playerNameInputField.gameObject.SetActive(false);
        var result = gamestate.ExecuteCommand(new GameServer.CommandApi.UpdatePlayerName(playerNameInputField.text));
        // The label changes only when the command succeeds, and then shows the name the result
        // returns rather than the typed text.
        if (result.success) {
            playerNameText.SetText(result.name);
        }
    }
}
