using UnityEngine;

/// <summary>
/// Class for trip plants, trips the character when touched
/// </summary>
public class Tripper : MonoBehaviour
{
    /// <summary>
    /// Any collider with PlayerController trips, including dead players.
    /// </summary>
    void OnTriggerEnter(Collider other)
    {
        PlayerController chara = other.GetComponent<PlayerController>();
        if (chara)
        {
            chara.Trip();
        }
    }
}
