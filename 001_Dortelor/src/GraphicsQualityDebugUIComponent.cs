using UnityEngine;
using UnityEngine.UI;

namespace Dortelor
{
    /// <summary>
    /// For handling inputs from the debug graphics preview menu.
    /// </summary>
    public class GraphicsQualityDebugUIComponent : MonoBehaviour
    {
        /// <summary>
        /// The effects the debug menu can toggle.
        /// </summary>
        public enum EPostProcessEffect
        {
            Bloom,
            ColorGrading
        }

        /// <summary>
        /// Returns straight away when toggle is null; otherwise switches the effect on every
        /// post-process to the toggle's state.
        /// </summary>
        public void TogglePostProcessEffect(EPostProcessEffect effect, Toggle toggle)
        {
            if (toggle == null)
            {
                return;
            }

            if (effect == EPostProcessEffect.Bloom)
            {
                QualitySettingsManager.Instance.SetPostBloomEnabled(toggle.isOn);
            }
            else
            {
                QualitySettingsManager.Instance.SetPostColorGradingEnabled(toggle.isOn);
            }
        }

        public void ToggleColorGrading(Toggle toggle)
        {
            TogglePostProcessEffect(EPostProcessEffect.ColorGrading, toggle);
        }

        public void ToggleBloom(Toggle toggle)
        {
            TogglePostProcessEffect(EPostProcessEffect.Bloom, toggle);
        }

        /// <summary>
        /// Flips the active state of the given object; it must not be null.
        /// </summary>
        public void ToggleGameObjectActive(GameObject other)
        {
            other.SetActive(!other.activeSelf);
        }


        // Start is called before the first frame update
        void Start()
        {

        }
    }
}
