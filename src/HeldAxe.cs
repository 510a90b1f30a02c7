/*
 * Base for held axes: each subclass defines what Swing does and the bool it returns.
 */
using UnityEngine;

public abstract class HeldAxe : MonoBehaviour
{
    public abstract bool Swing();
}
