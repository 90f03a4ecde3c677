namespace GameServer
{
    /// <summary>
    /// The names are the keys of match.PointMap; MatchRecord reads the results as the values 0 to 2.
    /// </summary>
    public enum MatchResult
    {
        Win,
        Draw,
        Loss,

        Count
    }

    public interface IMatchRecord
    {
    }

    /// <summary>
    /// The names are the currency keys of the balance.
    /// </summary>
    public enum CurrencyType
    {
        Regular,
        UpgradeA,
        UpgradeB,
        GachaToken,
        Energy,
        Trophy
    }

    public static class StaticCurrencies
    {
        public const string Regular    = "Regular";
        public const string UpgradeA   = "UpgradeA";
        public const string UpgradeB   = "UpgradeB";
        public const string GachaToken = "GachaToken";
        public const string Energy     = "Energy";
    }

    /// <summary>
    /// Used as the index of the doctors' UpgradeRequirements.
    /// </summary>
    public enum Rarity
    {
        Common,
        Rare,
        Epic,
        Legendary
    }

    /// <summary>
    /// The ten field positions come first, so a deck slot index is the position's value.
    /// </summary>
    public enum CardFieldPosition
    {
        Pitcher,
        Catcher,
        FirstBase,
        SecondBase,
        ThirdBase,
        Shortstop,
        LeftField,
        CenterField,
        RightField,
        DesignatedHitter,

        Invalid
    }

    public enum PuzzleResult
    {
        Win,
        Loss,
        Abandon
    }

    public enum PuzzleResultDetailed
    {
        FirstWin,
        RepeatWin,
        BlockedLoss,
        RepeatLoss,
        Victory_1star
    }

    /// <summary>
    /// The steps in the order the tutorial takes them; advancing adds 1. The names are the keys of
    /// the tutorial tuning's StepData.
    /// </summary>
    public enum TutorialStep
    {
        Intro,
        MatchBlocksIntro,
        HealPatientIntro,
        LootScreenIntro,
        UpgradeCurrencyIntro,
        DoctorUpgradeIntro,
        DoctorUpgradeTapProfile,
        DoctorUpgradeDoUpgrade,
        DoctorUpgradeSummarize,
        ColorBombIntro,
        ColorBombActivate,
        PuzzleGoalsIntro,
        SkillIntro,
        SkillCharging,
        SkillReady,
        SkillActivate,
        SkillReminder,
        CollectionIntro,
        CollectionMechanic,
        IceIntro,
        IceMechanic,
        GachaTokenIntro,
        BandageIntro,
        BandageMechanic,
        SwitchSkillIntro,
        SwitchSkillReady,
        SwitchSkillActivate,
        VirusIntro,
        VirusMechanic,

        Complete
    }

    public static class TuningAccessors
    {
    }
}
