using UnityEngine;

public class DemoAnimationSelector : MonoBehaviour
{
    private Animator m_Animator;

    /// <summary>
    /// The Animator is looked up lazily the first time. If none is found this does nothing and
    /// looks again on the next call.
    /// </summary>
    public void SwitchAnimation(int index)
    {
        // Make sure the animator is properly initialized
        if (!m_Animator)
            m_Animator = GetComponentInChildren<Animator>();

        // Set the Mode (int) to update the Animator conditions
        if (m_Animator)
            m_Animator.SetInteger("Mode", index);
    }
}
