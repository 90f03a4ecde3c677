using System.Collections.Generic;
using UnityEngine.UI;
using UnityEngine;

namespace Dortelor
{
    
    /// <summary>
    /// Shows average frame rate and frame time over the last 30 frames, refreshed every UpdateRate
    /// seconds of unscaled time. Needs a Text component on the same object; without one it does
    /// nothing.
    /// </summary>
    public class RenderStatsLabel : MonoBehaviour
    {
        // The fps refresh rate
        public float UpdateRate = 0.2f;

        // Used for calculating updates later on
        float m_lastUpdate;
        
        // A reference to the "Text" component we're going to write the value to
        Text m_textComponent;
        
        // Framerate calc.
        float m_dtAccumulator;
        int m_dtMaxHistory = 30;
        Queue<float> m_dtHistory;
        
        // Use this for initialization
        void Start()
        {
                // Grab the text component on us
                m_textComponent = GetComponent<Text>();
                m_dtHistory = new Queue<float>();
        }

    // Update is called once per frame

        void Update()
        {

            // If we have an active text component
            if (m_textComponent == null)
            {
                return;
            }

            float dt = Time.unscaledDeltaTime;
            m_dtAccumulator += dt;
            
            // SMOOTH FPS CALC... AVG FRAMETIME FOR LAST N DELTA TIMES ~ LAST 30 FRAMES OR SO
            m_dtHistory.Enqueue(dt);

            if (m_dtHistory.Count > m_dtMaxHistory)
            {
                // Keeps the accumulator equal to the sum of exactly the queued frame times.
                m_dtAccumulator -= m_dtHistory.Dequeue();
            }

            float currUpdate = Time.unscaledTime;

            // If the interval has passed
            if (currUpdate - m_lastUpdate >= UpdateRate)
            {
                m_lastUpdate = currUpdate;

                // This is the average frame time in seconds. For example, 30 frames of 0.02 s give
                // 0.02, shown as "50.00 fps / 20.00 ms". The queue cannot be empty here, since a
                // value was just enqueued.
                float averageFrameTime = m_dtAccumulator / m_dtHistory.Count; 
                
                // Update the text component text (Fixed to 2 decimal places)
                m_textComponent.text = $"{1f / averageFrameTime,4:F2} fps / {averageFrameTime * 1000f,4:F2} ms";

            }
        }
    }
}
