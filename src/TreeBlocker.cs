/*
 * Sets an animator bool for each block name and records each distinct name once. When the number
 * of names reaches stateCount, onAllStatesVisited fires a single time, since repeated names are
 * already recorded. Both blocking and unblocking calls count as a visit.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Events;

public class TreeBlocker : MonoBehaviour
{
    public int stateCount = 3;

    public Animator anim;

    public UnityEvent onAllStatesVisited;

    private List<string> visitedStates = new List<string>();

    public void SetBlock(string blockType, bool blocked)
    {
        anim.SetBool(blockType, blocked);
        if (!visitedStates.Contains(blockType))
        {
            visitedStates.Add(blockType);
            if (visitedStates.Count == stateCount)
            {
                onAllStatesVisited.Invoke();
            }
        }
    }
}
