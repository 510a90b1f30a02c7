// Stand-in for Feel (MoreMountains.Feedbacks MMF_Player, MoreMountains.Tools MMShuffle).
using System.Collections.Generic;
using UnityEngine;

namespace MoreMountains.Feedbacks
{
    public class MMF_Player : MonoBehaviour
    {
        // Stand-in-only: how many times PlayFeedbacks ran, and where the player was for the last play.
        public int playCount;
        public Vector3 lastPlayPosition;

        public virtual void PlayFeedbacks()
        {
            playCount++;
            lastPlayPosition = transform.position;
        }
    }
}

namespace MoreMountains.Tools
{
    public static class MMArray
    {
        // Shuffles the array in place (Fisher-Yates with UnityEngine.Random) and returns it.
        public static T[] MMShuffle<T>(this T[] array)
        {
            Shuffle(array);
            return array;
        }

        public static IList<T> MMShuffle<T>(this IList<T> list)
        {
            Shuffle(list);
            return list;
        }

        static void Shuffle<T>(IList<T> list)
        {
            for (int i = list.Count - 1; i > 0; i--)
            {
                int j = Random.Range(0, i + 1);
                T tmp = list[i];
                list[i] = list[j];
                list[j] = tmp;
            }
        }
    }
}
