/*
 * Runs the loot screen tutorial steps, and Init processes the current sequence. The intro step
 * shows a tooltip that OnFlowButtonsEnabled closes before hiding the flow buttons and moving on.
 * The currency step highlights opened boxes after 0.75 seconds.
 */
using UnityEngine;
using UnityEngine.UI;
using MenuSystem;

public class LootScreenTutorialView : BaseTutorialView
{
    [SerializeField]
    private Canvas _lootPanelCanvas;

    public override void Init()
    {
        base.Init();
        ProcessSequence();
    }

    protected override void ProcessSequence()
    {
        switch (curSequence)
        {
            case "LootScreenIntro": ShowTutorialTooltips(new Vector3(0, -725, 0), false); break;

            case "UpgradeCurrencyIntro":
                {
                    YieldedAction(() =>
                    {
                        Menu<LootScreen>.Instance.HighlightLootBoxesOpened();
                    }, 0.75f);
                    // OK advances the step without calling ProcessSequence, then shows the saga
                    // map.
                    ShowTutorialTooltips(new Vector3(0, -725, 0), true, () =>
                    {
                        AdvanceStep();
                        GameMenu<SagaMapScreen>.Show();
                    });

                    break;
                }

            default: break;
        }
    }

    public void OnFlowButtonsEnabled()
    {
        // Only the intro sequence reacts, which gives it its tooltip close and step advance; other
        // sequences ignore enabled flow buttons.
        switch (curSequence)
        {
            case "LootScreenIntro":
                {
                    tutorialTooltip.Close();
                    Menu<LootScreen>.Instance.HideFlowButtons();
                    ContinueNextStep();
                }
                break;
            default: break;
        }
    }
}
