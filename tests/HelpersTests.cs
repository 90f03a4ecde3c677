/*
 * Tests for the client's visual and UI helpers, run inside a live scene. UiObject builds the UI
 * pieces. Components get engine messages either directly through Engine.Send or through
 * Player.Frame, which Frames (from MenuTests) calls once per frame. Camera rendering is checked
 * through the record kept in Graphics.blits, and pure formatting utilities are called directly.
 * Input.mousePosition and Screen.width/height are global, so the tests that change them set them
 * back before finishing.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using dortelor.tech;
using GameServer;
using Host;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static AudioTests;
using static MenuTests;

/// <summary>
/// The client's visual and UI helpers as a scene holds them (objects on the frame loop, a camera
/// rendering, a tapped text), and the small utilities that compute something.
/// </summary>
public class HelpersTests : GameRunTests
{
    /// <summary>
    /// Returns a rect transform of the given size; a null parent makes it a scene root. With the
    /// default centred anchors, sizeDelta is the rect's full width and height.
    /// </summary>
    static RectTransform UiObject(string name, Transform parent, float width, float height)
    {
        // Passing typeof(RectTransform) to the constructor makes transform a RectTransform, so the
        // cast succeeds; a plain GameObject would throw here.
        var rt = (RectTransform)new GameObject(name, typeof(RectTransform)).transform;
        // With worldPositionStays false, the child keeps local position zero, so it sits centred
        // on its parent.
        rt.SetParent(parent, false);
        rt.sizeDelta = new Vector2(width, height);
        return rt;
    }

    [Fact]
    public void ATappedLinkOpensItsUrlAndPlainTextOpensNone()
    {
        // A screen-space overlay canvas: screen points are the canvas's own. "See terms and privacy"
        // is 21 characters across 210 units, ten a character, the label centred on (540, 960).
        RectTransform canvas = UiObject("Canvas", null, 1080, 1920);
        canvas.gameObject.AddComponent<Canvas>();
        // Centring the 1080x1920 canvas on (540, 960) makes it span 0..1080 by 0..1920, so canvas
        // and screen coordinates coincide.
        canvas.position = new Vector3(540, 960);
        RectTransform label = UiObject("Legal", canvas, 210, 30);
        var links = label.gameObject.AddComponent<OpenHyperlinks>();
        label.GetComponent<TextMeshProUGUI>().text =
            "See <link=\"https://example.com/terms\">terms</link> and <link=\"https://example.com/privacy\">privacy</link>";

        // The tap point is set on both Input.mousePosition and the event data, so both sources
        // agree. y 965 falls inside the label's 945..975 band.
        Action<float> tapAt = x =>
        {
            Input.mousePosition = new Vector3(x, 965);
            links.OnPointerClick(new PointerEventData { position = Input.mousePosition });
        };
        // The label spans x 435..645, ten units a character. x 600 is character 16, inside
        // "privacy" (characters 14..20, x 575..645).
        tapAt(600); // "privacy", the second link
        Assert.Equal("https://example.com/privacy", Application.openedURL);
        // x 485 is character 5, inside "terms" (characters 4..8, x 475..525).
        tapAt(485); // "terms"
        Assert.Equal("https://example.com/terms", Application.openedURL);
        // x 545 is character 11, inside plain "and". x 700 is past the label's right edge at 645.
        // Neither opens a URL, so openedURL keeps the terms link.
        tapAt(545); // "and"
        tapAt(700); // beside the label
        Assert.Equal("https://example.com/terms", Application.openedURL);
        // Resets the shared mouse position so later tests start from zero.
        Input.mousePosition = Vector3.zero;
    }

    [Fact]
    public void TheEventDispatcherRelaysContactsMouseDisableAndDestroy()
    {
        var sensor = new GameObject("Sensor");
        sensor.AddComponent<BoxCollider2D>();
        var dispatcher = sensor.AddComponent<EventDispatcher>();
        var ball = new GameObject("Ball").AddComponent<BoxCollider2D>();
        var crate = new GameObject("Crate").AddComponent<Collider>();
        var heard = new List<string>();
        dispatcher.onTriggerEnter2D += c => heard.Add("enter2D " + c.name);
        dispatcher.onTriggerStay2D += c => heard.Add("stay2D " + c.name);
        dispatcher.onTriggerExit2D += c => heard.Add("exit2D " + c.name);
        dispatcher.onCollisionEnter2D += c => heard.Add("hit2D");
        dispatcher.onTriggerEnter += c => heard.Add("enter " + c.name);
        dispatcher.onCollisionEnter += c => heard.Add("hit " + c.collider.name);
        dispatcher.onMouseDown += () => heard.Add("down");
        dispatcher.onMouseUp += () => heard.Add("up");
        dispatcher.onDisable += () => heard.Add("disable");
        dispatcher.onDestroy += () => heard.Add("destroy");

        // The stand-in's physics simulates no bodies: a contact is sent as the engine would send it.
        Engine.Send(dispatcher, "OnTriggerEnter2D", ball);
        Engine.Send(dispatcher, "OnTriggerStay2D", ball);
        Engine.Send(dispatcher, "OnTriggerExit2D", ball);
        Engine.Send(dispatcher, "OnCollisionEnter2D", new Collision2D());
        Engine.Send(dispatcher, "OnTriggerEnter", crate);
        // The Collision is built on the crate's collider, so the handler's c.collider.name reads
        // "Crate".
        Engine.Send(dispatcher, "OnCollisionEnter", new Collision(crate, Vector3.up));
        Engine.Send(dispatcher, "OnMouseDown");
        Engine.Send(dispatcher, "OnMouseUp");
        Engine.Send(dispatcher, "OnMouseDrag"); // no subscriber: nothing to relay
        // Deactivating raises the first "disable". Reactivating raises nothing, because the list
        // subscribes to no enable event.
        sensor.SetActive(false);
        sensor.SetActive(true);
        // Destroy is deferred to the end of the frame, which Player.Frame runs. An active object
        // is disabled before it is destroyed, which gives the second "disable" and then "destroy".
        UnityEngine.Object.Destroy(sensor);
        Player.Frame();

        // The expected order is the order of the sends, which shows each relay fires
        // synchronously.
        Assert.Equal(new[] { "enter2D Ball", "stay2D Ball", "exit2D Ball", "hit2D", "enter Crate", "hit Crate", "down", "up",
            "disable", "disable", "destroy" }, heard);
    }

    [Fact]
    public void ASceneBouncesScrollsAndTidiesUpOnTheFrameLoop()
    {
        var bouncer = new GameObject("Bouncer");
        // Inactive until 115, so the Bounce component isn't enabled before its private fields are
        // set.
        bouncer.SetActive(false);
        var bounce = bouncer.AddComponent<Bounce>();
        SetField(bounce, "_jumpPower", 2f);
        SetField(bounce, "_duration", 1f);
        SetField(bounce, "_jumpCount", 1);
        var background = new GameObject("Background");
        var line = background.AddComponent<LineRenderer>();
        // Puts a material into the renderer's private material array through reflection, so
        // line.material has a _MainTex offset to read.
        typeof(Renderer).GetField("m_Materials", BindingFlags.Instance | BindingFlags.NonPublic).SetValue(line, new[] { new Material(Shader.Find("Sprites/Default")) });
        // At 60 frames a second, 30 frames is 0.5 s. The offset is then dir * 0.5 = (0.25,
        // -0.125).
        SetField(background.AddComponent<BGOffsetter>(), "dir", new Vector2(0.5f, -0.25f));
        var debugOnly = new GameObject("DebugOnly");
        debugOnly.AddComponent<DebugObject>();
        var flash = new GameObject("Flash");
        // A 0.4 s lifetime has run out by the 0.5 s reached at 117.
        SetField(flash.AddComponent<SelfDestruct>(), "time", 0.4f);
        bouncer.SetActive(true);

        // Half of the one-second jump, so y is at its peak: _jumpPower, 2.
        Frames(30);
        Assert.Equal(2f, bouncer.transform.localPosition.y, 3); // the jump's top, half-way
        Assert.Equal(new Vector2(0.25f, -0.125f), line.material.GetTextureOffset("_MainTex"));
        Assert.False(debugOnly.activeSelf);
        Assert.True(flash == null);
        Frames(30);
        Assert.Equal(0f, bouncer.transform.localPosition.y, 3); // landed, and jumps again
        // 15 frames is 0.25 s into the second jump. Those 0.25 s plus the 15 frames after
        // reactivation reach 0.5 s, the peak again, so the 20 inactive frames added no time.
        Frames(15);
        bouncer.SetActive(false);
        float paused = bouncer.transform.localPosition.y;
        Frames(20);
        Assert.Equal(paused, bouncer.transform.localPosition.y);
        bouncer.SetActive(true);
        Frames(15);
        Assert.Equal(2f, bouncer.transform.localPosition.y, 3); // resumed where it stopped
        bounce.Reset(); // the jump stops: disabled, the bouncer stays put
        bouncer.SetActive(false);
        Frames(20);
        Assert.Equal(2f, bouncer.transform.localPosition.y, 3);

        // Coins fly out of a header's icon and back, one call as each arrives, then the end.
        RectTransform header = UiObject("Header", null, 300, 100);
        RectTransform icon = UiObject("Icon", header, 40, 40);
        icon.localPosition = new Vector3(100, 0);
        int arrived = 0, ended = 0;
        // Three coins plus the icon give the header four children. ended adds arrived at the
        // moment it runs, so (3, 3) shows it ran once, after all three arrivals.
        icon.DOTweenExplodeAndSeek(new Vector3(-200, -500), 3, 0.8f, 0.8f, () => arrived++, () => ended += arrived);
        Assert.Equal(4, header.childCount);
        Frames(120);
        Assert.Equal((3, 3), (arrived, ended));
        // Each coin is removed on arrival, leaving only the icon.
        Assert.Same(icon, header.Cast<Transform>().Single());
    }

    [Fact]
    public void LayoutGroupsPlaceTheirChildrenAndTheScalerAndDepthOfFieldFollowTheScreen()
    {
        RectTransform row = UiObject("Row", null, 300, 100);
        row.gameObject.AddComponent<hhHorizontalLayoutGroup>();
        RectTransform column = UiObject("Column", null, 100, 300);
        column.gameObject.AddComponent<hhVerticalLayoutGroup>();
        for (int i = 0; i < 3; i++)
        {
            // Row cells are 50, 60 and 70 wide, and column cells are as tall. A 300-wide row
            // starts at x = -150.
            UiObject("Cell" + i, row, 50 + i * 10, 20);
            UiObject("Cell" + i, column, 20, 50 + i * 10);
        }
        var scaler = UiObject("Canvas", null, 1080, 1920).gameObject.AddComponent<ConstantAspectCanvasScaler>();
        var camera = new GameObject("Camera").AddComponent<Camera>();
        camera.gameObject.AddComponent<DOF>().focalPlane = 3f;

        // One frame lets the layout groups and the scaler act.
        Frames(1);
        // Side by side from the upper left corner, and stacked from the top.
        Assert.Equal(new[] { new Vector2(-125, 40), new Vector2(-70, 40), new Vector2(-5, 40) },
            row.Cast<RectTransform>().Select(c => c.anchoredPosition));
        // The same trace runs on the column's vertical axis: 150-25, 150-50-30, 150-110-35. x is
        // -50+10.
        Assert.Equal(new[] { new Vector2(-40, 125), new Vector2(-40, 70), new Vector2(-40, 5) },
            column.Cast<RectTransform>().Select(c => c.anchoredPosition));

        // A portrait screen, narrower than the 4:3 reference, matches width; a wide one height.
        int width = Screen.width, height = Screen.height;
        Assert.Equal(0f, scaler.matchWidthOrHeight);
        // 2400/1080 ≈ 2.22 is wider than 4:3 ≈ 1.33, so the scaler should match height (1).
        Screen.width = 2400;
        Screen.height = 1080;
        Frames(1);
        float wide = scaler.matchWidthOrHeight;
        // The size is restored before the assertion, so a failure doesn't leave the screen wide
        // for other tests.
        Screen.width = width;
        Screen.height = height;
        Assert.Equal(1f, wide);

        // Blur at a quarter of the screen, then blended into the screen; DOF_ON only meanwhile.
        Graphics.blits.Clear();
        camera.Render();
        Assert.Equal(new[] { 0, 1 }, Graphics.blits.Select(b => b.pass));
        // Integer division: 1080x1920 would give 270x480.
        Assert.Equal((width / 4, height / 4), (Graphics.blits[0].dest.width, Graphics.blits[0].dest.height));
        // The quarter-size target from pass 0 is bound as _BlurTex for pass 1.
        Assert.Same(Graphics.blits[0].dest, Graphics.blits[1].materialState.GetTexture("_BlurTex"));
        // A null destination is the screen itself.
        Assert.Null(Graphics.blits[1].dest);
        Assert.Equal(3f, Shader.GetGlobalFloat("fdepth"));
        Assert.True(Shader.IsKeywordEnabled("DOF_OFF") && !Shader.IsKeywordEnabled("DOF_ON"));
        // Every temporary render texture taken during the render has been released.
        Assert.Equal(0, RenderTexture.temporariesInUse);
    }

    [Fact]
    public void PrettyFormatShowsTheTwoLargestUnitsAndTheTextHelpersCompute()
    {
        // 3d 4h 5m 6s keeps only days and hours, and 1:05:59 shows 01h05m, so lower units are
        // dropped, not rounded. Zero still shows one unit, 00s.
        Assert.Equal("03d04h", new TimeSpan(3, 4, 5, 6).PrettyFormat());
        Assert.Equal("01h05m", new TimeSpan(1, 5, 59).PrettyFormat());
        Assert.Equal("01m30s", TimeSpan.FromSeconds(90).PrettyFormat());
        Assert.Equal("00s", TimeSpan.Zero.PrettyFormat());

        Assert.Equal("max moves left", StringUtil.DisplayCamelCaseString("maxMovesLeft"));
        // The derived-type search leaves out the base type itself.
        Type[] menus = AppDomain.CurrentDomain.GetAllDerivedTypes(typeof(Menu));
        Assert.Contains(typeof(SagaMapScreen), menus);
        Assert.DoesNotContain(typeof(Menu), menus);

        // The newest line comes first, in its colour.
        var log = UiObject("Log", null, 400, 400).gameObject.AddComponent<GameplayDebugLog>();
        var text = log.gameObject.AddComponent<TextMeshProUGUI>();
        // The private field is pointed at the text added above, so AddLog writes where the test
        // reads.
        SetField(log, "_logText", text);
        log.AddLog("Patient Healed, Health +5", Color.green);
        log.AddLog("Moves left 3", Color.red);
        // Each entry carries its colour in hex, newest first, and every entry ends in a newline,
        // including the last.
        Assert.Equal("<#FF0000>Moves left 3</color>\n<#00FF00>Patient Healed, Health +5</color>\n", text.text);
    }

    [Fact]
    public void TheTutorialCountsThePlayersMatchesOnceTheServerIsReady()
    {
        // Checked before and after boot: the count stays zero until matches are played.
        Assert.Equal(0, GameServer.Tutorial.GetMatchCount());
        BootPastIntro(data);
        Assert.Equal(0, GameServer.Tutorial.GetMatchCount());

        // A win, a loss and a tie. All three count, whatever the scores.
        foreach (double[] scores in new[] { new double[] { 2, 1 }, new double[] { 0, 1 }, new double[] { 1, 1 } })
        {
            Api.ExecuteCommand(new CommandApi.StartMatch("bot", "m", "Weekly", new CurrencyDict()));
            Api.ExecuteCommand(new CommandApi.EndMatch(scores));
        }
        Assert.Equal(3, GameServer.Tutorial.GetMatchCount());
        Assert.Equal(3, GameServer.Tutorial.GetCurrentMatchId());
        Assert.Equal("Gacha tokens", Tuning.crateVisual.GetRewardVisuals("GachaToken").Name);
        Frames(2);
        // A logged error would open this popup (see MenuTests), so two frames with it closed mean
        // nothing above logged an error.
        Assert.False(GenericPopupScreen.Instance.isShown);
    }
}
