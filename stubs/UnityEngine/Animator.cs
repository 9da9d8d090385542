// Stand-in for the Unity engine's Animator: states switch at once on Play, and a clip that the
// controller lists moves on to its end state after its length; other states stay.
using System.Collections.Generic;

namespace UnityEngine
{
    /// <summary>
    /// The scene's controller data: the default state and, for each clip, the state it ends in and
    /// its length in seconds.
    /// </summary>
    public class RuntimeAnimatorController : Object
    {
        public string defaultState = "Idle";
        public Dictionary<string, KeyValuePair<string, float>> clips = new Dictionary<string, KeyValuePair<string, float>>();

        public RuntimeAnimatorController Clip(string state, string endState, float length)
        {
            clips[state] = new KeyValuePair<string, float>(endState, length);
            return this;
        }
    }

    public struct AnimatorStateInfo
    {
        internal string state;

        public bool IsName(string name)
        {
            return state == name;
        }
    }

    public class Animator : Behaviour
    {
        RuntimeAnimatorController controller;
        string state;
        float timeInState;

        public RuntimeAnimatorController runtimeAnimatorController
        {
            get { return controller; }
            set
            {
                controller = value;
                Play(value.defaultState);
            }
        }

        public void Play(string stateName)
        {
            state = stateName;
            timeInState = 0f;
        }

        /// <summary>
        /// Not part of the engine's API: the current state's name, for the host's report.
        /// </summary>
        public string CurrentStateName
        {
            get { return state; }
        }

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex)
        {
            return new AnimatorStateInfo { state = state };
        }

        internal bool Playing
        {
            get { return enabled && controller != null && state != null && controller.clips.ContainsKey(state); }
        }

        internal void Advance(float deltaTime)
        {
            if (!Playing)
            {
                return;
            }
            timeInState += deltaTime;
            KeyValuePair<string, float> clip = controller.clips[state];
            if (timeInState >= clip.Value - 0.0001f)
            {
                Play(clip.Key);
            }
        }
    }
}
