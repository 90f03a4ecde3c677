/*
 * Answers tutorial and story questions by pairing the player's tutorial state with tutorial
 * tuning. The current step's enum name serves as the sequence name and as the key into step
 * tuning, from which the screen, level, dialogs and key-step flag are read. While the tutorial is
 * inactive, the current-sequence getters return null, 0 or TutorialStep.Complete without looking
 * anything up. Story dialogs are chosen from the story sequences in tuning, skipping those the
 * player has already viewed.
 */
using System;
using System.Collections.Generic;
using dortelor.tech;

namespace GameServer
{
    public struct TutorialFunctions
    {
        readonly GameStateData gs;
        TuningData tuning;

        public TutorialFunctions(GameStateData gs, TuningData tuning)
        {
            this.gs = gs;
            this.tuning = tuning;
        }

        public static TutorialFunctions Create(GameStateData gs, TuningData tuning)
        {
            return new TutorialFunctions(gs, tuning);
        }

        public bool IsTutorialComplete()
        {
            // Either the completion flag or reaching the Complete step is enough.
            return gs.Tutorial.isComplete || gs.Tutorial.Step == TutorialStep.Complete;
        }

        public bool IsTutorialActive()
        {
            return gs.Tutorial.isActive;
        }

        public string GetCurrentSequenceName()
        {
            if (!IsTutorialActive()) { return null; }

            return gs.Tutorial.Step.ToString();
        }

        public TutorialStep GetCurrentSequenceStep()
        {
            if (!IsTutorialActive()) { return TutorialStep.Complete; }

            return gs.Tutorial.Step;
        }

        public string GetCurrentSequenceScreen()
        {
            if (!IsTutorialActive()) { return null; }

            return tuning.tutorial.Steps.StepData[GetCurrentSequenceName()].Screen;
        }

        public int GetCurrentSequenceLevelNum()
        {
            if (!IsTutorialActive()) { return 0; }
            return tuning.tutorial.Steps.StepData[GetCurrentSequenceName()].LevelNum;
        }

        public List<List<string>> GetCurrentSequenceDialogs()
        {
            if (!IsTutorialActive()) { return null; }

            return tuning.tutorial.Steps.StepData[GetCurrentSequenceName()].DialogDescriptions;
        }

        /// <summary>
        /// Unlike the current-sequence getters, these take any sequence name and do not check
        /// whether the tutorial is active.
        /// </summary>
        public List<List<string>> GetSequenceDialogs(string sequenceName)
        {
            return tuning.tutorial.Steps.StepData[sequenceName].DialogDescriptions;
        }

        public List<int> GetTilePositionsToFocus(string sequenceName)
        {
            return tuning.tutorial.Steps.StepData[sequenceName].MatchBlockIndexesToFocus;
        }

        public bool GetTutorialDialogShowContinue(string sequenceName)
        {
            return tuning.tutorial.Steps.StepData[sequenceName].DialogShowContinueButton;
        }

        public bool IsCurrentStepKey()
        {
            var sequenceName = GetCurrentSequenceName();
            // Short-circuits when the tutorial is inactive, so the step lookup runs only with a
            // real sequence name.
            return sequenceName != null && tuning.tutorial.Steps.StepData[sequenceName].KeyStep;
        }

        public delegate bool StoryTriggerCondition(DialogData dialogData);

        public (string, DialogData) GetActiveStoryDialog(StoryTriggerCondition storyTriggerCondition)
        {
            foreach (var pair in tuning.tutorial.StorySequences)
            {
                // Returns the first unviewed sequence, in story-sequence iteration order, whose
                // condition holds; the condition is invoked only for unviewed sequences, and
                // (null, null) means none qualify.
                if (!gs.Tutorial.viewedStorySequences.Contains(pair.Key) && storyTriggerCondition.Invoke(pair.Value))
                {
                    return (pair.Key, pair.Value);
                }
            }

            return (null, null);
        }

        public string GetQueuedSagaMapStorySequence()
        {
            return gs.Tutorial.queuedSagaMapStorySequence;
        }

        public DialogData GetStoryDialog(string storySequence)
        {
            return tuning.tutorial.StorySequences[storySequence];
        }
    }
}
