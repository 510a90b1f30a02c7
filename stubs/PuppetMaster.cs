// Stand-in for PuppetMaster (RootMotion.Dynamics): the puppet's state and mode.
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class PuppetMaster : MonoBehaviour
    {
        public enum State { Alive, Dead, Frozen }
        public enum Mode { Active, Kinematic, Disabled }

        // Dead unpins the muscles: the limb bodies leave their joints and fall (and take forces) as a ragdoll.
        public State state
        {
            get { return currentState; }
            set
            {
                currentState = value;
                if (value == State.Dead)
                    foreach (Joint joint in GetComponentsInChildren<Joint>(true)) joint.connectedBody = null;
            }
        }
        [SerializeField] State currentState;
        public Mode mode;
    }
}
