/*
 * Holds only a button prefab reference set in the inspector; no behaviour.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Dortelor
{
    public class QualitySettingsButtonListCreator : MonoBehaviour
    {
        public GameObject ButtonPrefab;
    }
}
