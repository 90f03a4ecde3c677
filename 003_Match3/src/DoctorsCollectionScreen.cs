/*
 * Lists every doctor of one candy colour as pooled cards, with one tab per colour. The card and
 * render-container pools are set up on first open. Opening, refreshing and each tab press all go
 * through OnColorTabPressed, which restyles the header and tabs, returns the current cards to the
 * pool through Reset, and then Populate adds the owned doctors followed by the unowned ones. At
 * most one card is tracked as selected. Closing the screen returns all cards to the pool.
 */
using System.Collections.Generic;
using DG.Tweening;
using Match3;
using MenuSystem;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

public class DoctorsCollectionScreen : GameMenu<DoctorsCollectionScreen>
{
    [SerializeField] private Canvas _uiCanvas;
    [SerializeField] private ObjectPool doctorsPool;
    /// <summary>
    /// Its containers are spread along the x axis in OnFirstOpen.
    /// </summary>
    public ObjectPool doctorRenderContainerPool;
    [SerializeField] private Transform doctorsContainer;

    [SerializeField] private Image headerBG;
    [SerializeField] private TextMeshProUGUI headerLabel;
    /// <summary>
    /// colorTabs, colorTabPips and colors are all indexed by the CandyColor integer value.
    /// </summary>
    [SerializeField] private Transform[] colorTabs;
    [SerializeField] private PipWidget[] colorTabPips;

    [SerializeField] private Color[] colors;

    /// <summary>
    /// Cards currently taken from doctorsPool. Reset returns them and empties the list.
    /// </summary>
    private List<GameObject> addedDoctors = new List<GameObject>();

    private CandyColor selectedType;
    private Transform selectedTab;

    private DoctorCard selectedDoctor;

    public override Canvas GetCanvas()
    {
        return _uiCanvas;
    }
    
    protected override void Awake()
    {
        base.Awake();
        
        // Red is the tab shown on the first open. Later opens reuse the last chosen colour.
        selectedType = CandyColor.Red;
        
        // bind tabs to pip widget
        for (int i = 0; i < 5; i++)
        {
            var pip = colorTabPips[i];
            var candyType = (CandyColor)i;
            pip._getPipCountDelegate = () => gamestate.Doctors.GetNewDoctorsCount(candyType);
        }
    }

    protected override void OnFirstOpen()
    {
        base.OnFirstOpen();
        
        doctorsPool.Initialize();
        doctorRenderContainerPool.Initialize();

        // Places the containers at x = 0, -2, -4 and so on, so each doctor model renders apart
        // from the others. For example, the third container ends up at x = -4.
        float distBetweenPanels = 0f;
        foreach (Transform renderContainer in doctorRenderContainerPool.transform)
        {
            Vector3 newPos = renderContainer.position;
            newPos.x = distBetweenPanels;
            renderContainer.position = newPos;
            distBetweenPanels -= 2.0f;
        }
    }
    
    protected override void OnOpen()
    {
        base.OnOpen();
        
        // Rebuilds the cards for the last selected colour.
        OnColorTabPressed(selectedType);

        BottomPanelWidget.HighlightDoctorsButton();
    }
    
    protected override void OnClose()
    {
        base.OnClose();

        Reset();
    }
    
    public override void OnBackPressed()
    {
        // Do nothing.
    }
    
    protected override void OnRefresh()
    {
        base.OnRefresh();
        
        OnColorTabPressed(selectedType);
    }
    
    protected override void OnEditorOpenAsRoot()
    {
        base.OnEditorOpenAsRoot();
    }
    
    public static void Show()
    {
        Menu<DoctorsCollectionScreen>.Open();
    }

    /// <summary>
    /// Clears the selection, then deactivates, resets and returns every card to the pool, so the
    /// next Populate starts from an empty container.
    /// </summary>
    private void Reset()
    {
        if (selectedDoctor != null)
        {
            selectedDoctor.Deselect();
            selectedDoctor = null;
        }
        
        foreach (GameObject card in addedDoctors)
        {
			card.SetActive(false);
			card.GetComponent<DoctorCard>().Reset();
            doctorsPool.ReturnObject(card);
        }

		addedDoctors.Clear();
    }

    private void Populate()
    {
        // Owned doctors are added first so they appear before the unowned ones.
        List<string> ownedDoctors = gamestate.Doctors.GetAllOwnedDoctorsOfType(selectedType);
        List<string> doctors = gamestate.Doctors.GetAllDoctorsOfType(selectedType);
        
        // Add owned doctors
        foreach (string ownedId in ownedDoctors)
        {
            GameObject doctor = doctorsPool.GetObject();
            int doctorLevel = gamestate.Doctors.GetDoctorLevel(ownedId);
            
            // Passing false keeps the card's local layout values rather than its world position.
            doctor.transform.SetParent(doctorsContainer, false);
            
            // Owned cards get their level, deck, upgrade and new flags, plus a callback that
            // equips the doctor and logs analytics.
            doctor.GetComponent<DoctorCard>().Populate(ownedId, 
                                                       doctorLevel, 
                                                       gamestate.Doctors.IsInActiveDeck(ownedId), 
                                                       gamestate.Doctors.CanAffordUpgrade(ownedId), 
                                                       gamestate.Doctors.IsNewDoctor(ownedId), () =>
                                                       {
                                                           var cmd = new GameServer.CommandApi.EquipDoctor(ownedId);
                                                           gamestate.ExecuteCommand(cmd);
            
                                                           Analytics.equipDoctor(ownedId);
                                                       });
            
            addedDoctors.Add(doctor);
            // Taking each owned id out of the full list leaves only unowned doctors for the second
            // loop.
            doctors.Remove(ownedId);
        }
        
        // Add non owned doctors
        foreach (string doctorId in doctors)
        {
            GameObject doctor = doctorsPool.GetObject();
            
            doctor.transform.SetParent(doctorsContainer, false);
            // A level of -1, all flags false and no equip callback mark the card as not owned.
            doctor.GetComponent<DoctorCard>().Populate(doctorId, -1, false, false, false);
            
            addedDoctors.Add(doctor);
        }
    }

    public void OnBlueTabPressed()
    {
        OnColorTabPressed(CandyColor.Blue);
    }

    public void OnYellowTabPressed()
    {
        OnColorTabPressed(CandyColor.Yellow);
    }

    public void OnRedTabPressed()
    {
        OnColorTabPressed(CandyColor.Red);
    }

    public void OnPurpleTabPressed()
    {
        OnColorTabPressed(CandyColor.Purple);
    }

    public void OnGreenTabPressed()
    {
        OnColorTabPressed(CandyColor.Green);
    }

    /// <summary>
    /// Shared by all five tab buttons and by OnOpen and OnRefresh. The previous tab and its first
    /// child shrink back to scale 1, and the new tab grows to 1.35. A colour without a case in the
    /// switch leaves the header text unchanged.
    /// </summary>
    public void OnColorTabPressed(CandyColor color)
    {
        if (selectedTab != null)
        {
            selectedTab.DOScale(1, .25f);
            selectedTab.GetChild(0).DOScale(1, .25f);
        }

        int colorIndex = (int) color;

        selectedTab = colorTabs[colorIndex];
        headerBG.color = colors[colorIndex];

        switch (color)
        {
            case CandyColor.Blue:
                headerLabel.text = Loc.Get("BLUE_DOCTORS_LABEL");
                break;
            case CandyColor.Red:
                headerLabel.text = Loc.Get("RED_DOCTORS_LABEL");
                break;
            case CandyColor.Yellow:
                headerLabel.text = Loc.Get("YELLOW_DOCTORS_LABEL");
                break;
            case CandyColor.Purple:
                headerLabel.text = Loc.Get("PURPLE_DOCTORS_LABEL");
                break;
            case CandyColor.Green:
                headerLabel.text = Loc.Get("GREEN_DOCTORS_LABEL");
                break;
        }

        selectedTab.DOScale(1.35f, .25f);

        // selectedType must be set before Populate, which reads it. Reset runs first so cards from
        // the previous tab do not pile up.
        selectedType = color;
        Reset();
        Populate();
    }
    
    public void OnSagaMapButtonPressed()
    {
        MenuSystem.GameMenu<SagaMapScreen>.Show();
    }
    
    /// <summary>
    /// Deselects the previous card unless the same card is chosen again, so only one card stays
    /// selected.
    /// </summary>
    public void SetSelectedDoctor(DoctorCard doctor)
    {
        if (selectedDoctor != null && selectedDoctor != doctor)
        {
            selectedDoctor.Deselect();
        }

        selectedDoctor = doctor;
    }

    /// <summary>
    /// Clears the selection without choosing a new card.
    /// </summary>
    public void DeselectActiveDoctor()
    {
        if (selectedDoctor != null)
        {
            selectedDoctor.Deselect();
            selectedDoctor = null;
        }
    }
}
