/*
 * Timeline mixer that, on each frame, passes the graph's root playable time to every input's
 * FMODEventPlayableBehavior through UpdateBehaviour.
 */
using UnityEngine;
using UnityEngine.Playables;

public class FMODEventMixerBehaviour : PlayableBehaviour
{
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        int inputCount = playable.GetInputCount();
        // This is the root playable's time, not the mixer's own local time, so every input
        // receives the same timeline position.
        float clipTime = (float)playable.GetGraph().GetRootPlayable(0).GetTime();

        for (int i = 0; i < inputCount; i++)
        {
            var input = (ScriptPlayable<FMODEventPlayableBehavior>)playable.GetInput(i);
            FMODEventPlayableBehavior inputBehavior = input.GetBehaviour();

            // Update the parameters of the behaviour
            inputBehavior.UpdateBehaviour(clipTime);
        }
    }
}
