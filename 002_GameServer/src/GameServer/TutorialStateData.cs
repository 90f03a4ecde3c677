/*
 * Tutorial progress: current step, completion flag, viewed story sequences and one queued
 * sequence, all set up by Create.
 */
using System.Collections.Generic;

namespace GameServer
{
    public class TutorialStateData
    {
        [Newtonsoft.Json.JsonProperty] public TutorialStep Step;
        [Newtonsoft.Json.JsonProperty] public bool isComplete;
        [Newtonsoft.Json.JsonProperty] public HashSet<string> viewedStorySequences;
        [Newtonsoft.Json.JsonProperty] public string queuedSagaMapStorySequence;

        internal void Create(CommandContext context)
        {
            Step                       = TutorialStep.Intro;            
            // With the tutorial disabled in tuning, the player starts complete and isActive is
            // false from the start.
            isComplete                 = context.tuning.userConfig.TutorialEnabled == false;
            viewedStorySequences       = new HashSet<string>();
            queuedSagaMapStorySequence = null;
        }

        /// <summary>
        /// Computed from Step and isComplete, yet still serialized with the fields.
        /// </summary>
        [Newtonsoft.Json.JsonProperty] public bool isActive => Step >= TutorialStep.Intro && !isComplete;
    }
}
