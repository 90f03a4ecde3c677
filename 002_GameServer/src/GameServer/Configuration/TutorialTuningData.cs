/*
 * Tutorial configuration: hint fade duration, tutorial steps, and story sequences keyed by string.
 */
using dortelor.tech;

namespace GameServer
{
    public class TutorialTuningData
    {
        public int        TutorialHintFadeDuration;
        public TutorialTuningSteps      Steps;
        public hhDictionary<string, DialogData>                          StorySequences;
    }
}
