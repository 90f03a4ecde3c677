/*
 * Builds a fixed catalog of FMOD event wrappers for each sound the game can trigger, grouped into
 * six nested containers by game area. Creating one AudioEvents instance creates every container
 * and, through them, every wrapper from its event path. Gameplay, music, button, hub, presentation
 * and reward sounds are reached as named fields. Animation-driven sounds are instead kept as
 * name-to-wrapper pairs, so they can be looked up by a string key at run time. AudioManager
 * creates one instance in its OnAwake and exposes it as Events.
 */
using System.Collections.Generic;

public class AudioEvents
{

    /// <summary>
    /// These six fields are set in declaration order as the object is built, so every container
    /// exists as soon as the AudioEvents constructor returns and callers never see a null group.
    /// </summary>
    public GameplaySFX gameplaySFX = new GameplaySFX();
    public Music music = new Music();
    public InterfaceButtons interfaceButtons = new InterfaceButtons();
    public HubScreen hubScreen = new HubScreen();
    public Presentation presentation = new Presentation();
    public MatchRewardScreen matchResultsScreen = new MatchRewardScreen();

    /// <summary>
    /// Pairs a lookup key with its wrapper. Because this is a struct, the list holds copies, so
    /// changing an entry means replacing the whole list element rather than editing a field through
    /// the indexer.
    /// </summary>
    public struct EventLink
    {
        public string Name;
        public FMODEventWrapper Event;

        /// <summary>
        /// Stores both values as given; neither is checked, so a null wrapper or a repeated name is
        /// kept as is.
        /// </summary>
        public EventLink(string n, FMODEventWrapper e)
        {
            Name = n;
            Event = e;
        }
    }

    /// <summary>
    /// Board, tile, ability, HUD and level voice-over sounds for a match, plus a keyed list of unit
    /// animation sounds. Unlike the other containers, its fields are assigned in the constructor
    /// body, not in initializers.
    /// </summary>
    public class GameplaySFX {
        /// <summary>
        /// Searched by FindAnimationEvent. It is public and can be replaced after construction, in
        /// which case lookups use the new list.
        /// </summary>
        public List<EventLink> AnimationEvents;
        /// <summary>
        /// All wrapper fields below stay null until the constructor body assigns them.
        /// </summary>
        public FMODEventWrapper candyMatch;
        public FMODEventWrapper gemSwap;
        public FMODEventWrapper gemSwapInvalid;
        public FMODEventWrapper gemMatchedReg;
        public FMODEventWrapper gemMatchedBomb;
        public FMODEventWrapper gemMatchedTank;
        public FMODEventWrapper gemMatchedChain;
        public FMODEventWrapper gemPlusUse;
        public FMODEventWrapper gemRainbowUse;
        public FMODEventWrapper gemDestroySpecial;
        public FMODEventWrapper gemDestroyBomb;
        public FMODEventWrapper gemDestroyRow;
        public FMODEventWrapper gemDestroyTank;
        public FMODEventWrapper bandaidDestroy;
        public FMODEventWrapper brickDestroy;
        public FMODEventWrapper iceBrickDestroy;
        public FMODEventWrapper virusDestroy;
        public FMODEventWrapper virusDuplicate;
        public FMODEventWrapper metalBoxDestroy;
        public FMODEventWrapper turnGem;
        public FMODEventWrapper turnWoosh;
        
        /// <summary>
        /// Six voice lines, one per level field, numbered 1 to 6; there is no array here, so
        /// callers choose the field by name.
        /// </summary>
        public FMODEventWrapper level1Voice;
        public FMODEventWrapper level2Voice;
        public FMODEventWrapper level3Voice;
        public FMODEventWrapper level4Voice;
        public FMODEventWrapper level5Voice;
        public FMODEventWrapper level6Voice;

        /// <summary>
        /// One charged and one used sound for each of six colors. The colors are separate fields,
        /// so mapping a color to its sound is left to callers.
        /// </summary>
        public FMODEventWrapper abilitySkillChargedBlue;
        public FMODEventWrapper abilitySkillChargedGreen;
        public FMODEventWrapper abilitySkillChargedPurple;
        public FMODEventWrapper abilitySkillChargedRed;
        public FMODEventWrapper abilitySkillChargedYellow;
        public FMODEventWrapper abilitySkillChargedOrange;
        public FMODEventWrapper abilitySkillUsedBlue;
        public FMODEventWrapper abilitySkillUsedGreen;
        public FMODEventWrapper abilitySkillUsedPurple;
        public FMODEventWrapper abilitySkillUsedRed;
        public FMODEventWrapper abilitySkillUsedYellow;
        public FMODEventWrapper abilitySkillUsedOrange;
        public FMODEventWrapper hudHealPatient;
        public FMODEventWrapper hudCompleteGoal;
        public FMODEventWrapper hudCollectGoal;
        
        /// <summary>
        /// Linear search over AnimationEvents using C# string equality, which is ordinal and
        /// case-sensitive. For example, "fmodWolfClawAttack" returns the wrapper for the Wolf claw
        /// path, while "FmodWolfClawAttack" matches nothing. The cost grows with the list length on
        /// every call.
        /// </summary>
        public FMODEventWrapper FindAnimationEvent( string name ) {
            // The scan runs front to back and returns on the first hit, so if two entries shared a
            // name, only the earlier one could ever be found.
            for( int i = 0; i < AnimationEvents.Count; ++i ) {
                if( AnimationEvents[i].Name == name ) {
                    return AnimationEvents[i].Event;
                }
            }
            // Reached when no key matches, including for a null name, so callers must check for
            // null before using the result.
            return null;
        }

        /// <summary>
        /// Fills the animation lookup list first and then assigns each named wrapper. Every wrapper
        /// is created from a literal event path, so changing a sound means editing the path here.
        /// </summary>
        public GameplaySFX() {
            // The keys follow an "fmod" prefix plus unit plus action pattern, and the paths are
            // grouped by unit under the Units folder. A new key only becomes findable if it is
            // added to this list.
            AnimationEvents = new List<EventLink>() {
                new EventLink( "fmodImpactGen", new FMODEventWrapper("event:/Gameplay/Units/Impact/CombatImpactGen") ),
                new EventLink( "fmodAvatarAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Avatar/VO_AvatarAttackEfforts") ),
                new EventLink( "fmodAvatarDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Avatar/VO_AvatarDeath") ),
                new EventLink( "fmodAvatarWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Avatar/VO_AvatarWoundEfforts") ),
                new EventLink( "fmodAvatarBowPull", new FMODEventWrapper("event:/Gameplay/Units/Avatar/WPN_BowPull") ),
                new EventLink( "fmodAvatarBowRelease", new FMODEventWrapper("event:/Gameplay/Units/Avatar/WPN_BowRelease") ),
                new EventLink( "fmodAvatarHammerAttack", new FMODEventWrapper("event:/Gameplay/Units/Avatar/WPN_HammerAttack") ),
                new EventLink( "fmodAvatarHammerFlourish", new FMODEventWrapper("event:/Gameplay/Units/Avatar/WPN_HammerFlourish") ),
                new EventLink( "fmodAvatarMeleeAttack", new FMODEventWrapper("event:/Gameplay/Units/Avatar/WPN_MeleeAttack") ),
                new EventLink( "fmodAvatarSwordAttack", new FMODEventWrapper("event:/Gameplay/Units/Avatar/WPN_SwordAttack") ),
                new EventLink( "fmodAvatarSwordSpecialAttack", new FMODEventWrapper("event:/Gameplay/Units/Avatar/WPN_SwordSpecial") ),
                new EventLink( "fmodBeeAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Bee/VO_BeeAttack") ),
                new EventLink( "fmodBeeWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Bee/VO_BeeWound") ),
                new EventLink( "fmodBeeDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Bee/VO_BeeDeath") ),
                new EventLink( "fmodBeeStingerAttack", new FMODEventWrapper("event:/Gameplay/Units/Bee/WPN_StingAttack") ),
                new EventLink( "fmodBeeSpellAttack", new FMODEventWrapper("event:/Gameplay/Units/Bee/WPN_BeeSpell") ),
                new EventLink( "fmodBunnyAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Bunny/VO_BunnyAttack") ),
                new EventLink( "fmodBunnyWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Bunny/VO_BunnyWound") ),
                new EventLink( "fmodBunnyDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Bunny/VO_BunnyDeath") ),
                new EventLink( "fmodBunnyAttack", new FMODEventWrapper("event:/Gameplay/Units/Bunny/WPN_BunnyAttack") ),
                new EventLink( "fmodBunnySpellAttack", new FMODEventWrapper("event:/Gameplay/Units/Bunny/WPN_BunnySpell") ),
                new EventLink( "fmodCPlantAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/CPlant/VO_CPlantAttack") ),
                new EventLink( "fmodCPlantWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/CPlant/VO_CPlantWound") ),
                new EventLink( "fmodCPlantDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/CPlant/VO_CPlantDeath") ),
                new EventLink( "fmodCPlantAttack", new FMODEventWrapper("event:/Gameplay/Units/CPlant/WPN_CPlantAttack") ),
                new EventLink( "fmodCPlantBurrow", new FMODEventWrapper("event:/Gameplay/Units/CPlant/WPN_CPlantBurrow") ),
                new EventLink( "fmodCrossbonesAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Crossbones/VO_CrossbonesAttack") ),
                new EventLink( "fmodCrossbonesWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Crossbones/VO_CrossbonesWound") ),
                new EventLink( "fmodCrossbonesDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Crossbones/VO_CrossbonesDeath") ),
                new EventLink( "fmodCrossbonesAttack", new FMODEventWrapper("event:/Gameplay/Units/Crossbones/WPN_CrossbonesAttack") ),
                new EventLink( "fmodEyeMageAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/EyeMage/VO_EyeMageAttack") ),
                new EventLink( "fmodEyeMageWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/EyeMage/VO_EyeMageWound") ),
                new EventLink( "fmodEyeMageDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/EyeMage/VO_EyeMageDeath") ),
                new EventLink( "fmodEyeMageAttack", new FMODEventWrapper("event:/Gameplay/Units/EyeMage/WPN_EyeMageAttack") ),
                new EventLink( "fmodEyeMageSpellAttack", new FMODEventWrapper("event:/Gameplay/Units/EyeMage/WPN_EyeMageSummon") ),
                new EventLink( "fmodFairyAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Fairy/VO_FairyAttack") ),
                new EventLink( "fmodFairyWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Fairy/VO_FairyWound") ),
                new EventLink( "fmodFairyDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Fairy/VO_FairyDeath") ),
                new EventLink( "fmodFairyAttack", new FMODEventWrapper("event:/Gameplay/Units/Fairy/WPN_FairyAttack") ),
                new EventLink( "fmodFairySpellAttack", new FMODEventWrapper("event:/Gameplay/Units/Fairy/WPN_FairyMagic") ),
                new EventLink( "fmodGoblinAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Goblin/VO_GoblinAttack") ),
                new EventLink( "fmodGoblinWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Goblin/VO_GoblinWound") ),
                new EventLink( "fmodGoblinDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Goblin/VO_GoblinDeath") ),
                new EventLink( "fmodGoblinAttack", new FMODEventWrapper("event:/Gameplay/Units/Goblin/WPN_GoblinAttack") ),
                new EventLink( "fmodGoblinSpellAttack", new FMODEventWrapper("event:/Gameplay/Units/Goblin/WPN_GoblinMagic") ),
                new EventLink( "fmodGolemAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Golem/VO_GolemAttack") ),
                new EventLink( "fmodGolemWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Golem/VO_GolemWound") ),
                new EventLink( "fmodGolemDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Golem/VO_GolemDeath") ),
                new EventLink( "fmodGolemAttack", new FMODEventWrapper("event:/Gameplay/Units/Golem/WPN_GolemAttack") ),
                new EventLink( "fmodTreantAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Treant/VO_TreantAttack") ),
                new EventLink( "fmodTreantWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Treant/VO_TreantWound") ),
                new EventLink( "fmodTreantDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Treant/VO_TreantDeath") ),
                new EventLink( "fmodTreantAttack", new FMODEventWrapper("event:/Gameplay/Units/Treant/WPN_TreantAttack") ),
                new EventLink( "fmodWolfBiteAttackVoice", new FMODEventWrapper("event:/Gameplay/Units/Wolf/VO_WolfBiteAttack") ),
                new EventLink( "fmodWolfDeathVoice", new FMODEventWrapper("event:/Gameplay/Units/Wolf/VO_WolfDeath") ),
                new EventLink( "fmodWolfWoundVoice", new FMODEventWrapper("event:/Gameplay/Units/Wolf/VO_WolfWound") ),
                new EventLink( "fmodWolfClawAttack", new FMODEventWrapper("event:/Gameplay/Units/Wolf/WPN_WolfClaw") )
            };

            candyMatch = new FMODEventWrapper("");
            // Board sounds for swapping, matching and destroying gems, plus the obstacle tiles,
            // all under the Gameboard folder.
            gemSwap = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemSwap");
            gemSwapInvalid = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemSwapInvalid");
            gemMatchedReg = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemMatchedReg");
            gemMatchedBomb = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemMatchedBomb");
            gemMatchedTank = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemMatchedTank");
            gemMatchedChain = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemMatchedChain");
            gemPlusUse = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemPlusUse");
            gemRainbowUse = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemRainbowUse");
            gemDestroySpecial = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemDestroySpecial");
            gemDestroyBomb = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemDestroyBomb");
            gemDestroyRow = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemDestroyRow");
            gemDestroyTank = new FMODEventWrapper("event:/SoundEffects/Gameboard/GemDestroyTank");
            bandaidDestroy = new FMODEventWrapper("event:/SoundEffects/Gameboard/BandadDestroy");
            brickDestroy = new FMODEventWrapper("event:/SoundEffects/Gameboard/BrickDestroy");
            iceBrickDestroy = new FMODEventWrapper("event:/SoundEffects/Gameboard/IceBrickDestroy");
            virusDestroy = new FMODEventWrapper("event:/SoundEffects/Gameboard/VirusDestroy");
            virusDuplicate = new FMODEventWrapper("event:/SoundEffects/Gameboard/VirusDuplicate");
            metalBoxDestroy = new FMODEventWrapper("event:/SoundEffects/Gameboard/MetalBoxDestroy");
            // Ability sounds sit under their own Abilities folder, with Charged and Used variants
            // for each color.
            abilitySkillChargedBlue = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillChargedBlue");
            abilitySkillChargedGreen = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillChargedGreen");
            abilitySkillChargedPurple = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillChargedPurple");
            abilitySkillChargedRed = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillChargedRed");
            abilitySkillChargedYellow = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillChargedYellow");
            abilitySkillChargedOrange = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillChargedOrange");
            abilitySkillUsedBlue = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillUsedBlue");
            abilitySkillUsedGreen = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillUsedGreen");
            abilitySkillUsedPurple = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillUsedPurple");
            abilitySkillUsedRed = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillUsedRed");
            abilitySkillUsedYellow = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillUsedYellow");
            abilitySkillUsedOrange = new FMODEventWrapper("event:/SoundEffects/Abilities/SkillUsedOrange");
            // HUD feedback sounds for goal and patient progress.
            hudHealPatient = new FMODEventWrapper("event:/SoundEffects/HUD/HealPatient");
            hudCompleteGoal = new FMODEventWrapper("event:/SoundEffects/HUD/CompleteGoal");
            hudCollectGoal = new FMODEventWrapper("event:/SoundEffects/HUD/CollectGoal");
            // The two turn sounds live in the Gameboard folder even though their fields are
            // declared next to the tile sounds above.
            turnGem = new FMODEventWrapper("event:/SoundEffects/Gameboard/TurnGemTransision");
            turnWoosh = new FMODEventWrapper( "event:/SoundEffects/Gameboard/TurnWoosh");
            // The level voice-overs share the VO folder with youDidItVoice in Presentation.
            level1Voice = new FMODEventWrapper( "event:/SoundEffects/VO/VO_Level1" );
            level2Voice = new FMODEventWrapper( "event:/SoundEffects/VO/VO_Level2" );
            level3Voice = new FMODEventWrapper( "event:/SoundEffects/VO/VO_Level3" );
            level4Voice = new FMODEventWrapper( "event:/SoundEffects/VO/VO_Level4" );
            level5Voice = new FMODEventWrapper( "event:/SoundEffects/VO/VO_Level5" );
            level6Voice = new FMODEventWrapper("event:/SoundEffects/VO/VO_Level6");
        }
    }

    /// <summary>
    /// Music events built by field initializers. masterMusic is the one AudioManager.Start plays,
    /// and the three stingers are separate events from it.
    /// </summary>
    public class Music {
        public FMODEventWrapper stingerPregameMusic = new FMODEventWrapper("event:/Music/PregameStartStinger");
        public FMODEventWrapper stingerLoseMusic = new FMODEventWrapper("event:/Music/EndgameLoseStinger");
        public FMODEventWrapper stingerWinMusic = new FMODEventWrapper("event:/Music/EndgameWinStinger");
        /// <summary>
        /// Started once from AudioManager.Start. StopMusic and FadeMusic act on the music bus, not
        /// on this wrapper directly.
        /// </summary>
        public FMODEventWrapper masterMusic = new FMODEventWrapper("event:/Music/Music");
    }

    /// <summary>
    /// Button feedback sounds for generic sizes and for specific actions such as back, upgrade,
    /// claim, confirm, locked and start, plus the continue prompt.
    /// </summary>
    public class InterfaceButtons {
        public FMODEventWrapper buttonGenLarge = new FMODEventWrapper("event:/Interface/ButtonGenLarge");
        public FMODEventWrapper buttonGenMed = new FMODEventWrapper("event:/Interface/ButtonGenMed");
        public FMODEventWrapper buttonGenSmall = new FMODEventWrapper("event:/Interface/ButtonGenSmall");
        public FMODEventWrapper buttonBack = new FMODEventWrapper("event:/Interface/ButtonBack");
        public FMODEventWrapper buttonUpgrade = new FMODEventWrapper("event:/Interface/ButtonUpgrade");
        public FMODEventWrapper buttonClaim = new FMODEventWrapper("event:/Interface/ButtonClaim");
        public FMODEventWrapper buttonConfirm = new FMODEventWrapper("event:/Interface/ButtonConfirm");
        public FMODEventWrapper buttonLocked = new FMODEventWrapper("event:/Interface/ButtonLocked");
        public FMODEventWrapper buttonStart = new FMODEventWrapper("event:/Interface/ButtonStart");
        public FMODEventWrapper tapToContinue = new FMODEventWrapper("event:/Interface/TapToContinue");
    }

    /// <summary>
    /// Pop-up and tooltip sounds, with paths under the Presentation HUD folder.
    /// </summary>
    public class HubScreen {
        public FMODEventWrapper popUpOpenHud = new FMODEventWrapper("event:/Presentation/HUD/PopUpOpen");
        public FMODEventWrapper popUpCloseHud = new FMODEventWrapper("event:/Presentation/HUD/PopUpClose");
        public FMODEventWrapper toolTipPopUpHud = new FMODEventWrapper("event:/Presentation/HUD/ToolTipPopUp");
    }

    /// <summary>
    /// Shared reward, upgrade and post-match result sounds.
    /// </summary>
    public class Presentation {
        public FMODEventWrapper coinReward = new FMODEventWrapper("event:/Presentation/Shared/CoinReward");
        public FMODEventWrapper fusionReward = new FMODEventWrapper("event:/Presentation/Shared/FusionReward");
        public FMODEventWrapper doctorLevelUp = new FMODEventWrapper("event:/Presentation/Upgrade/DoctorLevelUp");
        public FMODEventWrapper doctorUnLock = new FMODEventWrapper("event:/Presentation/Upgrade/DoctorUnLock");
        public FMODEventWrapper levelCompleteSuccessPopup = new FMODEventWrapper("event:/Presentation/Postmatch/LevelCompletePopup");
        public FMODEventWrapper levelCompleteFailurePopup = new FMODEventWrapper("event:/Presentation/Postmatch/LevelFialedPopup");
        /// <summary>
        /// This voice line's path is under the SoundEffects VO folder, although it is grouped here
        /// with presentation sounds.
        /// </summary>
        public FMODEventWrapper youDidItVoice = new FMODEventWrapper("event:/SoundEffects/VO/VO_YouDidIt");
    }

    /// <summary>
    /// Sounds for the post-match reward sequence: a shake and an open step, then one sound per
    /// reward kind. The enclosing AudioEvents exposes it through the field named
    /// matchResultsScreen.
    /// </summary>
    public class MatchRewardScreen {
        public FMODEventWrapper rewardsMedicineShake = new FMODEventWrapper("event:/Presentation/Rewards/Shake");
        public FMODEventWrapper rewardsMedicineOpen = new FMODEventWrapper("event:/Presentation/Rewards/Open");
        public FMODEventWrapper rewardsDoctor = new FMODEventWrapper("event:/Presentation/Rewards/RewardDoctor");
        public FMODEventWrapper rewardsGold= new FMODEventWrapper("event:/Presentation/Rewards/RewardGold");
        public FMODEventWrapper rewardsKey = new FMODEventWrapper("event:/Presentation/Rewards/RewardKeys");
        public FMODEventWrapper rewardsPurpleCrystal = new FMODEventWrapper("event:/Presentation/Rewards/RewardPurpleCrystal");
        public FMODEventWrapper rewardsRedCrystal = new FMODEventWrapper("event:/Presentation/Rewards/RewardRedCrystal");
    }
}
