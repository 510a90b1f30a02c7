using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class WakeUpSequence : MonoBehaviour
{
    void Start()
    {
        StartCoroutine(DoWakeUp());
    }

    /// <summary>
    /// Blocks input at once, for one frame plus 3 + 2 + 0.3 = 5.3 seconds, while the wake-up poses play.
    /// </summary>
    IEnumerator DoWakeUp()
    {
        PlayerController player = PlayerController.instance;
        player.blockers.Add(this);
        yield return null;
        player.anim.CrossFade("lyingDown", 0.01f);
        yield return new WaitForSeconds(3f);
        player.anim.CrossFade("sitUp", 0.1f);
        yield return new WaitForSeconds(2f);
        player.anim.CrossFade("default", 0.25f);
        yield return new WaitForSeconds(0.3f);
        player.blockers.Remove(this);
    }
}
