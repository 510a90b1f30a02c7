/*
 * Plays a footstep each time a foot's height above this object drops through 0.2 units between
 * frames. The clip comes from the tag of the ground hit by a short downward ray, or else from the
 * first dictionary entry. The lower of the two foot effects gets a Burst event.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.VFX;

public class Footsteps : MonoBehaviour
{
    public Transform[] feet;
    public GenericDictionary<string, AudioClip> clips = new GenericDictionary<string, AudioClip>();

    public VisualEffect leftFootEffect;
    public VisualEffect rightFootEffect;
    public LayerMask layerMask;

    AudioSource aud;

    /// <summary>
    /// Each foot's height relative to this transform on the previous frame, seeded in Start so the
    /// first Update compares against real values.
    /// </summary>
    float[] lastYs;
    float stepPos = 0.2f;
    void Start()
    {
        aud = GetComponent<AudioSource>();

        lastYs = new float[feet.Length];
        for (int i = 0; i < lastYs.Length; i++)
        {
            lastYs[i] = feet[i].position.y - transform.position.y;
        }
    }

    private void Update()
    {
        for (int i = 0; i < feet.Length; i++)
        {
            var foot = feet[i];

            var dist = foot.position.y - transform.position.y;

            // Fires only on the downward crossing: a foot at 0.25 last frame and 0.18 now plays a
            // step, while a foot that stays below 0.2 does not play again.
            if (dist <= stepPos && lastYs[i] > stepPos)
            {
                AudioClip chosenClip;
                RaycastHit hit;
                if (Physics.Raycast(transform.position + Vector3.up * 0.5f, Vector3.down, out hit, 1, layerMask, QueryTriggerInteraction.Ignore))
                {
                    var tag = hit.collider.tag;
                    if (clips.ContainsKey(tag))
                    {
                        chosenClip = clips[tag];
                    }
                    else
                    {
                        chosenClip = clips.First().Value;
                    }

                }
                else
                {
                    chosenClip = clips.First().Value;
                }

                if (chosenClip != aud.clip)
                {
                    aud.clip = chosenClip;
                }

                aud.time = 0;
                aud.Play();

                if (leftFootEffect != null && rightFootEffect != null)
                {

                    (leftFootEffect.transform.position.y < rightFootEffect.transform.position.y ? leftFootEffect : rightFootEffect).SendEvent("Burst");
                }
            }

            lastYs[i] = dist;
        }

    }



}
