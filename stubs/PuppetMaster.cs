// Stand-in for PuppetMaster (RootMotion.Dynamics): the puppet's state and mode.
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class PuppetMaster : MonoBehaviour
    {
        public enum State { Alive, Dead, Frozen }
        public enum Mode { Active, Kinematic, Disabled }

        public State state;
        public Mode mode;
    }
}
