using System.Collections.Generic;
using System.Linq;
using GameServer;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using dortelor.tech;
using Xunit;

/// <summary>
/// The cards (the client's card tuning and the card icon, on the booted game's tuning and server)
/// and a list reordered by dragging one of its items, built as a scene holds them.
/// </summary>
public class CardsAndListsTests : GameRunTests
{
    // A new object under parent with the component, as a scene holds it.
    static T Child<T>(Transform parent, string name) where T : Component
    {
        var go = new GameObject(name);
        go.transform.SetParent(parent, false);
        return go.AddComponent<T>();
    }

    // Sets a component's serialized fields by name, as the scene file does before Awake.
    static T Wire<T>(T component, params object[] namesAndValues) where T : Component
    {
        for (int i = 0; i < namesAndValues.Length; i += 2)
        {
            AudioTests.SetField(component, (string)namesAndValues[i], namesAndValues[i + 1]);
        }
        return component;
    }

    [Fact]
    public void ACardsUpgradeValuesFollowItsLevelUnderItsStatsNames()
    {
        BootTests.Boot(data);
        CardTuning cards = Tuning.cards;
        Assert.Equal(40, cards.CardsCount());
        Assert.Equal(new[] { "Catcher0", "Catcher1", "Catcher2", "Catcher3" }, cards.GetCardListForPosition(CardFieldPosition.Catcher));

        // A pitch is listed under its own id, batting and fielding under their attributes' names;
        // the ability chance is no upgrade. Past the last level the last value holds.
        CardUpgrades pitcher = cards.GetCardUpgrades("Pitcher2");
        Assert.Equal(new[] { "Batting", "Fielding", "Pitcher2Pitch" }, pitcher.GetNames());
        Assert.Equal(new[] { "14", "16", "18", "18" }, new[] { 1, 2, 3, 9 }.Select(level => pitcher.GetUpgradeValue("Pitcher2Pitch", level)));
        Assert.Equal(10f, cards.GetHitDoorSize("Pitcher2", 2));
        Assert.Equal(new[] { 16f }, cards.GetEffectivenessValues("Pitcher2", 2));
        Assert.Equal(25f, cards.GetAbilityProcChance("Pitcher2", 3));

        // Beside the pitcher, a catcher (no pitches) shows an empty pitch row: 0, not upgradeable.
        var catcher = new CardUpgrades(cards.GetCardUpgrades("Catcher1"));
        catcher.MergeUpgrades(pitcher);
        Assert.Equal(pitcher.GetNames(), catcher.GetNames());
        Assert.Equal("8", catcher.GetUpgradeValue("Batting", 2));
        Assert.Equal("0", catcher.GetUpgradeValue("Pitcher2Pitch", 2));
        Assert.False(catcher.IsUpgradeable("Pitcher2Pitch"));
        Assert.True(catcher.IsUpgradeable("Batting"));
        Assert.Empty(cards.GetEffectivenessValues("Catcher1", 2));
    }

    [Fact]
    public void TheCardIconShowsSalaryRarityProgressAndItsFoundAndLockedStates()
    {
        MenuTests.BootPastIntro(data);
        var root = new GameObject("CardIcon");
        root.SetActive(false);
        Transform t = root.transform;
        var button = root.AddComponent<Button>();
        var cost = Child<TextMeshProUGUI>(t, "Cost");
        var level = Child<TextMeshProUGUI>(t, "Level");
        var levelImage = Child<Image>(t, "LevelImage");
        GameObject locked = Child<Image>(t, "Locked").gameObject, notFound = Child<Image>(t, "NotFound").gameObject;
        GameObject upgrade = Child<Image>(t, "Upgrade").gameObject, beginner = Child<Image>(t, "Beginner").gameObject;
        var bar = Child<ProgressBar>(t, "Progress");
        var fill = Child<Image>(bar.transform, "Fill");
        var barText = Child<TextMeshProUGUI>(bar.transform, "Text");
        Wire(bar, "_fillImage", fill, "_progressText", barText);
        var grey = new Material(Shader.Find("UI/Greyscale"));
        var shader = Wire(root.AddComponent<OverrideShader>(), "_overrideMaterial", grey);
        var icon = Wire(root.AddComponent<TestInventoryIcon>(), "CostText", cost, "LevelText", level, "LevelTextImage", levelImage,
            "lockedState", locked, "foundState", notFound, "upgradeState", upgrade, "beginnerPlayer", beginner,
            "rarityBackgroundImage", Child<Image>(t, "Rarity"), "playerImage", Child<Image>(t, "Player"),
            "progressBar", bar, "blackAndWhiteShaderOverride", shader);
        root.SetActive(true);
        var rarities = Tuning.uiVisual.rarity;

        // A starter card: owned once, Beginner, 1 of the 2 duplicates for level 2.
        icon.SetCardId(MenuTests.Api, "Pitcher0");
        Assert.Equal(new[] { "$8", "Level 1", "1/2" }, new[] { cost.text, level.text, barText.text });
        Assert.Equal(0.5f, fill.fillAmount);
        Assert.Equal(rarities.GetVisualData((int)CardRarities.Beginner).colour, levelImage.color);
        Assert.True(beginner.activeSelf && button.interactable);
        Assert.False(notFound.activeSelf || locked.activeSelf || upgrade.activeSelf);

        // A card not found yet: its own salary and rarity, the not-found mark.
        icon.SetCardId(MenuTests.Api, "Pitcher3");
        Assert.Equal(new[] { "$20", "0/1" }, new[] { cost.text, barText.text });
        Assert.Equal(rarities.GetVisualData((int)CardRarities.Epic).colour, levelImage.color);
        Assert.True(notFound.activeSelf);
        Assert.False(beginner.activeSelf);

        // A second duplicate (and the coins) makes the upgrade ready; at the top level the bar is full.
        var rewards = new GrantedRewards();
        RewardFunctions.GrantCard(GameServerManager.Instance.GetGameState(0).Cards, GameServerManager.Tuning.cards, "Pitcher0", 1, ref rewards);
        icon.SetCardId(MenuTests.Api, "Pitcher0");
        Assert.True(upgrade.activeSelf);
        Assert.Equal("2/2", barText.text);
        RewardFunctions.GrantCard(GameServerManager.Instance.GetGameState(0).Cards, GameServerManager.Tuning.cards, "Pitcher0", 14, ref rewards);
        for (int i = 0; i < 3; i++)
        {
            MenuTests.Api.ExecuteCommand(new CommandApi.LevelUpCard("Pitcher0"));
        }
        icon.SetCardId(MenuTests.Api, "Pitcher0");
        Assert.Equal(new[] { "Level 4", "MAX" }, new[] { level.text, barText.text });
        Assert.Equal(1f, fill.fillAmount);
        Assert.False(upgrade.activeSelf);

        // Locked: the lock shows, the icon turns grey and cannot be tapped; unlocked, it can again.
        icon.SetLockedState(true);
        Assert.True(locked.activeSelf);
        Assert.False(levelImage.gameObject.activeSelf || button.interactable);
        Assert.Same(grey, cost.material);
        icon.SetLockedState(false);
        Assert.True(levelImage.gameObject.activeSelf && button.interactable);
        Assert.Null(cost.material);
        // Rebound to an unlocked card, a lock shown before goes.
        icon.SetLockedState(true);
        icon.SetCardId(MenuTests.Api, "Pitcher0");
        Assert.False(locked.activeSelf);
        Assert.Null(cost.material);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void DraggingAnItemTwoPlacesDownMovesItThereAndCompletesTheDrag()
    {
        MenuTests.BootPastIntro(data);
        var list = Child<hhVerticalLayoutGroup>(SagaMapScreen.Instance.transform, "List");
        ((RectTransform)list.transform).sizeDelta = new Vector2(100f, 500f);
        var dropZone = list.gameObject.AddComponent<DropZone>();
        var placeholder = Child<Image>(SagaMapScreen.Instance.transform, "Placeholder").gameObject;
        placeholder.SetActive(false);
        var items = "ABCDE".Select(name =>
        {
            var item = Child<Image>(list.transform, name.ToString());
            item.gameObject.AddComponent<CanvasGroup>();
            return Wire(item.gameObject.AddComponent<Draggable>(), "placeholder", placeholder.transform);
        }).ToArray();
        Draggable b = items[1];
        // A drag carried off the list and let go there leaves B where it was; the next one reorders.
        var off = new PointerEventData { position = b.transform.position, pointerDrag = b.gameObject };
        ((IPointerDownHandler)b).OnPointerDown(off);
        ((IBeginDragHandler)b).OnBeginDrag(off);
        ((IPointerExitHandler)dropZone).OnPointerExit(off);
        ((IEndDragHandler)b).OnEndDrag(off);
        Assert.Equal("ABCDE", string.Concat(list.transform.Cast<Transform>().Select(c => c.name)));
        var slots = new List<int>();
        var completed = new List<Transform>();
        b.OnDragPositionUpdate.AddListener((d, parent) => slots.Add(placeholder.transform.GetSiblingIndex()));
        b.OnDragComplete.AddListener((d, parent) => completed.AddRange(new[] { d.transform, parent }));
        MenuTests.Frames(1);

        // Pressed, B rises to the top canvas and its placeholder keeps its slot.
        var pointer = new PointerEventData { position = b.transform.position, pointerDrag = b.gameObject };
        ((IPointerDownHandler)b).OnPointerDown(pointer);
        Assert.Same(MenuManager.Instance.GetTopCanvas().transform, b.transform.parent);
        Assert.Equal(1, placeholder.transform.GetSiblingIndex());
        MenuTests.Frames(1);
        ((IBeginDragHandler)b).OnBeginDrag(pointer);

        // The pointer goes down two items' height, a step a frame; the layout places the list each frame.
        float itemHeight = ((RectTransform)b.transform).rect.height, startY = pointer.position.y;
        for (float down = 25f; down <= 2 * itemHeight; down += 25f)
        {
            pointer.position = new Vector2(pointer.position.x, startY - down);
            ((IDragHandler)b).OnDrag(pointer);
            MenuTests.Frames(1);
        }
        Assert.Equal(new[] { 2, 3 }, slots);

        // Released as the input module does: up, drop on the list, end of the drag.
        ((IPointerUpHandler)b).OnPointerUp(pointer);
        ((IDropHandler)dropZone).OnDrop(pointer);
        ((IEndDragHandler)b).OnEndDrag(pointer);
        Assert.Equal("ACDBE", string.Concat(list.transform.Cast<Transform>().Select(c => c.name)));
        Assert.Equal(new[] { b.transform, list.transform }, completed);
        Assert.False(placeholder.activeSelf);
        Assert.True(b.GetComponent<CanvasGroup>().blocksRaycasts);
        MenuTests.Frames(1);
        Assert.True(items[3].transform.position.y > b.transform.position.y && b.transform.position.y > items[4].transform.position.y);

        // A press without a drag puts the item back where it was.
        ((IPointerDownHandler)items[0]).OnPointerDown(pointer);
        ((IPointerUpHandler)items[0]).OnPointerUp(pointer);
        Assert.Equal("ACDBE", string.Concat(list.transform.Cast<Transform>().Select(c => c.name)));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }
}
