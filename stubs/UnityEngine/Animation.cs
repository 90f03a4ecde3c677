// Stand-in for Unity's Animator and AnimationCurve, which no registry serves. No animation is
// played: an Animator keeps the triggers that are set (until ResetTrigger, since no controller
// consumes them) and stays in the state that its view names ({"$type": "Animator", "state":
// "patient_idleDefault"}), on layer 0. Called members only, with GetBool, Unity's read-back of a
// trigger.
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public struct AnimatorStateInfo
    {
        private readonly string _name;

        internal AnimatorStateInfo(string name)
        {
            _name = name;
        }

        /// <summary>Whether this is the state of that name, or of that path ("Base Layer.name").</summary>
        public bool IsName(string name)
        {
            return !string.IsNullOrEmpty(_name) && (name == _name || name == "Base Layer." + _name);
        }
    }

    public class Animator : Behaviour
    {
        [SerializeField]
        private string m_State = null; // set by views
        private readonly HashSet<string> _triggers = new HashSet<string>();

        public void SetTrigger(string name)
        {
            _triggers.Add(name);
        }

        public void ResetTrigger(string name)
        {
            _triggers.Remove(name);
        }

        /// <summary>For a trigger: whether it is set.</summary>
        public bool GetBool(string name)
        {
            return _triggers.Contains(name);
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo(layerIndex == 0 ? m_State : null);
        }
    }

    /// <summary>A curve of keys; the game only names the type.</summary>
    [Serializable]
    public class AnimationCurve
    {
    }
}
