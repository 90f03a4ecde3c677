/*
 * Serializable shapes for tutorial and user-config tuning. Each tutorial step keyed by string
 * inherits DialogData's dialog text, screen and level. UserConfigTuningData carries starting
 * currency, an id prefix and the tutorial switch.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;

namespace GameServer
{
    //Tutorial tuning
    [Serializable]
    public class TutorialTuningSteps
    {
        public hhDictionary<string, TutorialStepData> StepData;
    }

    [Serializable]
    public class TutorialStepData : DialogData
    {
        public bool KeyStep;
        public List<int> MatchBlockIndexesToFocus;
    }

    [Serializable]
    public class DialogData
    {
        /// <summary>
        /// Nested lists: each inner list is a separate group of strings.
        /// </summary>
        public List<List<String>> DialogDescriptions;
        public string Screen;
        public int LevelNum;
        public bool DialogShowContinueButton;
    }

    [Serializable]
    public class UserConfigTuningData
    {
        public CurrencyDict StartCurrency;
        public string IdPrefix;
        public bool TutorialEnabled;
    }
}
