using System;
using System.IO;
using System.Linq;
using GameServer;
using Host;
using Match3;
using MenuSystem;
using UnityEngine;
using Xunit;
using static MenuTests;

/// <summary>
/// The doctor screens from the host's boot, through the views' buttons: the collection by colour,
/// equipping, the profile and its level up, the new-doctor popup and the 3D portraits.
/// </summary>
public class DoctorScreenTests : GameRunTests
{
    static DoctorsCollectionScreen Collection { get { return DoctorsCollectionScreen.Instance; } }

    static DoctorProfilePopupScreen Profile { get { return DoctorProfilePopupScreen.Instance; } }

    // Boots past the saga map's intro; with grantAll, the debug screen grants every doctor (one
    // more copy of the starters, the others new).
    void Boot(bool grantAll)
    {
        BootPastIntro(data, grantAll ? new[] { "GrantAllDoctorsButton" } : new string[0]);
    }

    static void OpenCollection()
    {
        Tap(BottomPanelWidget.Instance, "DoctorsButton");
        Frames(10);
        Assert.True(Collection.isShown && Collection.gameObject.activeInHierarchy);
    }

    static Transform[] Cards
    {
        get { return Enumerable.Range(0, Find(Collection, "Doctors").childCount).Select(i => Find(Collection, "Doctors").GetChild(i)).ToArray(); }
    }

    static void TapCard(Transform card)
    {
        card.GetComponent<UnityEngine.UI.Button>().onClick.Invoke();
    }

    static bool Shown(Component root, string path)
    {
        return Find(root, path).gameObject.activeSelf;
    }

    // Taps the colour's tab, then the index-th card and its upgrade button: the profile opens.
    static void OpenProfile(string tab, int index)
    {
        Tap(Collection, "Tabs/" + tab);
        TapCard(Cards[index]);
        Tap(Cards[index], "SelectedButtons/UpgradeButton");
        Assert.True(Profile.isShown);
    }

    static void SetBalance(string currency, int amount)
    {
        Api.ExecuteCommand(new CommandApi.Debug_AddCurrency(currency, amount - Api.Currency.GetBalance(currency)));
    }

    static Transform Dialog { get { return Find(Profile, "Dialog"); } }

    static void TapLevelUp()
    {
        Tap(Dialog, "LevelUp/LevelUpButton");
    }

    [Fact]
    public void TheCollectionListsOwnedDoctorsFirstByColourWithPipsForNewOnes()
    {
        Boot(false);
        OpenCollection();
        Assert.Equal("Red", Text(Collection, "Header/Label"));
        Assert.Equal(Color.white, Find(BottomPanelWidget.Instance, "DoctorsButton/Label").GetComponent<TMPro.TMP_Text>().color);

        // Blue: the starter Doctor_001 (owned, equipped, its portrait in colour) before the locked
        // Doctor_007 (in black).
        Tap(Collection, "Tabs/BlueTab");
        Assert.Equal("Blue", Text(Collection, "Header/Label"));
        Assert.Equal(2, Cards.Length);
        Assert.Equal("Level 1", Text(Cards[0], "Level"));
        Assert.True(Shown(Cards[0], "EquippedBorder") && !Shown(Cards[0], "Locked"));
        Assert.False(Shown(Cards[0], "UpgradeArrow"));   // one copy; a level up takes two
        Assert.Equal("", Text(Cards[1], "Level"));
        Assert.True(Shown(Cards[1], "Locked") && !Shown(Cards[1], "EquippedBorder"));
        Assert.Equal(Color.white, Find(Cards[0], "Portrait").GetComponent<UnityEngine.UI.RawImage>().color);
        Assert.Equal(Color.black, Find(Cards[1], "Portrait").GetComponent<UnityEngine.UI.RawImage>().color);

        // A card's portrait: a pooled render container with the doctor's model, its camera on the
        // model's head joint a frame later.
        Texture texture = Find(Cards[0], "Portrait").GetComponent<UnityEngine.UI.RawImage>().texture;
        var container = Find(Collection, "RenderContainerPool").GetComponentsInChildren<DoctorRenderContainer>().Single(c => c.renderTexture == texture);
        Transform model = Find(container, "Model").GetChild(0);
        Assert.StartsWith("Doctor_001", model.name);
        Camera camera = Find(container, "Camera").GetComponent<Camera>();
        Assert.Equal(0.4f, camera.orthographicSize);
        Frames(1);
        Assert.Equal(Find(model, "head_JNT").position + new Vector3(0, 0, 2), camera.transform.position);

        // A locked card does not select; an owned one shows its buttons.
        TapCard(Cards[1]);
        Assert.False(Shown(Cards[1], "SelectedButtons"));
        TapCard(Cards[0]);
        Assert.True(Shown(Cards[0], "SelectedButtons"));

        // Back on the map the debug screen grants every doctor; the collection comes back on the
        // last tab, with a pip on each colour that has a new doctor.
        Tap(Collection, "SagaMapButton");
        Assert.True(SagaMapScreen.Instance.isShown && !Collection.isShown);
        Tap(SagaMapScreen.Instance, "DebugButton");
        Tap(DebugScreen.Instance, "GrantAllDoctorsButton");
        Tap(DebugScreen.Instance, "CloseButton");
        OpenCollection();
        Assert.Equal("Blue", Text(Collection, "Header/Label"));
        Assert.Equal(new[] { "1", "1", "1", "1" }, new[] { "BlueTab", "GreenTab", "PurpleTab", "YellowTab" }.Select(tab => Text(Collection, "Tabs/" + tab + "/Pip/Badge/Count")));
        Assert.False(Shown(Collection, "Tabs/RedTab/Pip/Badge"));
        Assert.Equal("Level 1", Text(Cards[1], "Level"));
        Assert.True(Shown(Cards[1], "NewPip") && !Shown(Cards[0], "NewPip"));
        Assert.True(Shown(Cards[0], "UpgradeArrow"));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void EquippingAnotherDoctorOfAColourChangesTheDeck()
    {
        Boot(true);
        OpenCollection();
        Tap(Collection, "Tabs/BlueTab");
        TapCard(Cards[0]);
        TapCard(Cards[1]);
        Assert.False(Shown(Cards[0], "SelectedButtons"));   // one card selected at a time

        Tap(Cards[1], "SelectedButtons/EquipButton");
        Assert.Equal("Doctor_007", Api.Doctors.ActiveDeckDoctors().Single(id => Api.Doctors.GetDoctorColor(id) == CandyColor.Blue));
        Assert.True(Shown(Cards[1], "EquippedBorder") && !Shown(Cards[0], "EquippedBorder"));
        Assert.False(Shown(Cards[1], "SelectedButtons"));
        Assert.False(GenericPopupScreen.Instance.isShown);
    }

    [Fact]
    public void AProfileShowsTheDoctorInItsPortraitAndMarksANewOneViewed()
    {
        Boot(true);
        OpenCollection();
        Assert.True(Api.Doctors.IsNewDoctor("Doctor_004"));
        OpenProfile("YellowTab", 0);

        Assert.Equal("Dr. Dev", Text(Dialog, "Name/Text"));
        Assert.Equal("Switch", Text(Dialog, "Skill/Name"));
        Assert.Equal("Swaps two blocks without a match.", Text(Dialog, "Skill/Description"));
        Assert.Equal("1", Text(Dialog, "Level"));
        Assert.Equal("14", Text(Dialog, "HealPower"));
        Assert.Equal(new[] { "100", "15", "2" }, new[] { 0, 1, 2 }.Select(i => Text(Dialog, "LevelUp/Cost/Currency" + i + "/Text")));
        Assert.False(Api.Doctors.IsNewDoctor("Doctor_004"));

        // The portrait: the doctor's model in the render container, whose camera renders into it.
        var container = Find(Profile, "DoctorRenderContainer").GetComponent<DoctorRenderContainer>();
        Assert.StartsWith("Doctor_004", Find(container, "Model").GetChild(0).name);
        Assert.Same(container.renderTexture, Find(Dialog, "Portrait").GetComponent<UnityEngine.UI.RawImage>().texture);
        Assert.Same(container.renderTexture, Find(container, "Camera").GetComponent<Camera>().targetTexture);

        // Closed, the collection no longer marks the doctor new.
        Tap(Profile, "CloseButton");
        Assert.False(Profile.isShown);
        Assert.False(Shown(Cards[0], "NewPip") || Shown(Collection, "Tabs/YellowTab/Pip/Badge"));
    }

    [Fact]
    public void LevellingUpTakesThePriceAndRaisesLevelAndHealingPower()
    {
        Boot(true);
        OpenCollection();
        OpenProfile("BlueTab", 0);
        Assert.Equal("10", Text(Dialog, "HealPower"));

        TapLevelUp();
        Assert.Equal(2, Api.Doctors.GetDoctorLevel("Doctor_001"));
        Assert.Equal(0, Api.Doctors.GetDoctorDuplicateCount("Doctor_001"));
        Assert.Equal(450, Api.Currency.GetBalance(StaticCurrencies.Regular));
        Assert.Equal(10, Api.Currency.GetBalance(StaticCurrencies.UpgradeA));
        Assert.Equal("2", Text(Dialog, "Level"));
        Assert.Equal("10", Text(Dialog, "HealPower"));   // counts up after a second
        Assert.Equal(new[] { "150", "25" }, new[] { 0, 1 }.Select(i => Text(Dialog, "LevelUp/Cost/Currency" + i + "/Text")));
        Frames(120);
        Assert.Equal("12", Text(Dialog, "HealPower"));
        Assert.True(Find(Profile, "DoctorRenderContainer/Model").GetComponentInChildren<Animator>().GetBool("Reaction0"));

        // The tutorial's free upgrade needs no duplicates or currency: it spends the token.
        Profile.ShowFreeUpgrade();
        Assert.True(Shown(Dialog, "LevelUp/FreeText") && !Shown(Dialog, "LevelUp/Cost"));
        TapLevelUp();
        Assert.Equal(3, Api.Doctors.GetDoctorLevel("Doctor_001"));
        Assert.Equal(0, Api.Currency.GetBalance("DoctorUpgradeToken"));
        Assert.Equal(450, Api.Currency.GetBalance(StaticCurrencies.Regular));
        Assert.False(Shown(Dialog, "LevelUp/FreeText"));

        // Closed before the count-up ends: the reaction plays on the closed profile, no error.
        Tap(Profile, "CloseButton");
        Frames(120);
        Assert.False(Profile.isShown || GenericPopupScreen.Instance.isShown);
        Assert.Equal(3, Api.Doctors.GetDoctorLevel("Doctor_001"));
    }

    [Fact]
    public void ShortOfCurrencyTheProfileOffersCoinsOrShowsTheCost()
    {
        Boot(true);
        OpenCollection();
        var popup = GenericPopupScreen.Instance;

        // Duplicates enough, 5 bandages short: 5 x 5 coins, rounded up to 30, on top of the 50.
        SetBalance(StaticCurrencies.UpgradeA, 5);
        OpenProfile("GreenTab", 0);
        TapLevelUp();
        Assert.True(popup.isShown);
        Assert.Equal("Not enough to upgrade", Text(popup, "Header/Title"));
        Assert.Equal("The upgrade costs <sprite name=\"Regular\">50<sprite name=\"UpgradeA\">10. Use coins for what you are missing?", Text(popup, "Message"));
        Assert.Equal("Use <sprite name=\"Regular\">30", Text(popup, "OkButton/Label"));
        Tap(popup, "OkButton");
        Assert.Equal(2, Api.Doctors.GetDoctorLevel("Doctor_002"));
        Assert.Equal(500 - 50 - 30, Api.Currency.GetBalance(StaticCurrencies.Regular));
        Assert.Equal(0, Api.Currency.GetBalance(StaticCurrencies.UpgradeA));
        Assert.Equal("2", Text(Dialog, "Level"));
        Tap(Profile, "CloseButton");

        // No offer when the coins cannot pay the price and the conversion (10) together, nor when
        // coins themselves are short: the cost is shown and nothing is taken.
        OpenProfile("RedTab", 0);
        foreach (int coins in new[] { 55, 40 })
        {
            SetBalance(StaticCurrencies.Regular, coins);
            SetBalance(StaticCurrencies.UpgradeA, 9);
            TapLevelUp();
            Assert.Equal("Something went wrong", Text(popup, "Header/Title"));
            Assert.Equal("You need <sprite name=\"Regular\">50<sprite name=\"UpgradeA\">10 to level up.", Text(popup, "Message"));
            Assert.Equal("OK", Text(popup, "OkButton/Label"));
            Tap(popup, "OkButton");
            Assert.Equal(1, Api.Doctors.GetDoctorLevel("Doctor_003"));
            Assert.Equal(coins, Api.Currency.GetBalance(StaticCurrencies.Regular));
        }
        Tap(Profile, "CloseButton");

        // Too few duplicates: no offer, however many coins.
        SetBalance(StaticCurrencies.Regular, 5000);
        OpenProfile("YellowTab", 0);
        TapLevelUp();
        Assert.Equal("You need <sprite name=\"Regular\">100<sprite name=\"UpgradeA\">15<sprite name=\"UpgradeB\">2 to level up.", Text(popup, "Message"));
        Assert.Equal(1, Api.Doctors.GetDoctorLevel("Doctor_004"));
    }

    [Fact]
    public void TheNewDoctorPopupShowsTheDoctorAndItsSkill()
    {
        Boot(false);
        DoctorUnlockedPopupScreen.Show("Doctor_005");
        var popup = DoctorUnlockedPopupScreen.Instance;
        Assert.True(popup.isShown);
        Assert.Equal("Dr. Emi", Text(popup, "Dialog/Name/Text"));
        Assert.Equal("Column Blast", Text(popup, "Dialog/Skill/Name"));
        Assert.Equal("Clears a whole column.", Text(popup, "Dialog/Skill/Description"));
        Animator animator = Find(popup, "DoctorRenderContainer/Model").GetComponentInChildren<Animator>();
        Assert.StartsWith("Doctor_005", animator.name);

        // The doctor reacts once the unlock has played.
        Frames(30);
        Assert.False(animator.GetBool("Reaction0"));
        Frames(40);
        Assert.True(animator.GetBool("Reaction0"));

        Tap(popup, "CloseButton");
        Assert.False(popup.isShown);
        Assert.False(GenericPopupScreen.Instance.isShown);
    }
}
