using dortelor.tech;

namespace GameServer.Configuration
{
    public class TutorialTuningData
    {
        public int        TutorialHintFadeDuration;
        public TutorialTuningSteps      Steps;
        public hhDictionary<string, DialogData>                          StorySequences;
    }
}
