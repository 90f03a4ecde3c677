/*
 * Inspector slots for gameplay sound events, grouped by headers. Each slot is a serializable
 * FMODEventWrapper, so its event path is picked in the Inspector and resolved on first Play. A
 * slot left empty plays nothing.
 */
using UnityEngine;

public class GameplayAudioEvents : AudioEvents
{
    [Header("Bat and Ball")]
    public FMODEventWrapper batSwing;
    public FMODEventWrapper ballHit;
    public FMODEventWrapper ballCatch;
    public FMODEventWrapper ballHitDoor;

    [Header("Door")]
    public FMODEventWrapper doorRefreshSingleDoor;
    /// <summary>
    /// Home-run doors come in special and general variants, and each is split into home and away.
    /// </summary>
    public FMODEventWrapper doorHRSpecialHome;
    public FMODEventWrapper doorHRSpecialAway;
    public FMODEventWrapper doorHRGenHome;
    public FMODEventWrapper doorHRGenAway;
    public FMODEventWrapper doorHitOut;
    public FMODEventWrapper doorHitSingle;
    public FMODEventWrapper doorHitDouble;
    public FMODEventWrapper doorHitTripple;
    public FMODEventWrapper doorHitHR;

    [Header("Ramp")]
    public FMODEventWrapper rampUp;
    public FMODEventWrapper rampDown;

    [Header("Crowd")]
    public FMODEventWrapper crowdScoreHome;
    public FMODEventWrapper crowdScoreAway;
    public FMODEventWrapper crowdHitSingleHome;
    public FMODEventWrapper crowdHitDoubleHome;
    public FMODEventWrapper crowdHitTripleHome;
    public FMODEventWrapper crowdHitHRHome;
    public FMODEventWrapper crowdHitSingleAway;
    public FMODEventWrapper crowdHitDoubleAway;
    public FMODEventWrapper crowdHitTripleAway;
    public FMODEventWrapper crowdHitHRAway;
    public FMODEventWrapper crowdChange;


    [Header("Announcer")]
    public FMODEventWrapper announcerOut;
    public FMODEventWrapper announcerStrike;
    public FMODEventWrapper announcerHomeRun;
    public FMODEventWrapper announcerPlayBall;

    [Header("Presentation")]
    public FMODEventWrapper organInning;
    public FMODEventWrapper scoreTally;
}
