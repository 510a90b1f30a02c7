/*
 * While a live player is inside the trigger, the music pitch rises linearly from 1 toward
 * maxPitch. The mixer's MusicPitch parameter is set to the inverse of that pitch. When a live
 * player leaves, the player reference and inZone are cleared and both values go back to 1.
 */
using UnityEngine;

public class MusicSpeedUp : MonoBehaviour
{
    public float maxPitch = 2;
    public float timeToMax = 10;

    private PlayerController player;
    private float pitch = 1;
    private bool inZone;

    private void OnTriggerEnter(Collider other)
    {
        if (enabled)
        {
            if (other.GetComponent<PlayerController>())
            {
                PlayerController controller = other.GetComponent<PlayerController>();
                if (controller != null && !controller.dead)
                {
                    player = controller;
                    inZone = true;
                }
            }
        }
    }

    private void OnTriggerExit(Collider other)
    {
        if (enabled)
        {
            PlayerController controller = other.GetComponent<PlayerController>();
            // Exit resets only for a live player; once the player is dead, Update also stops
            // changing the pitch, so it stays at its last value.
            if (controller != null && !controller.dead)
            {
                inZone = false;
                player = null;
                GameManager.instance.musicSource.pitch = 1;
                GameManager.instance.audioMixer.SetFloat("MusicPitch", 1);
                pitch = 1;
            }
        }
    }

    private void Update()
    {
        if (inZone)
        {
            if (player != null && !player.dead)
            {
                // Pitch rises by (maxPitch - 1) / timeToMax per second: with 2 and 10 it climbs
                // 0.1 per second and reaches 2 after 10 seconds in the zone.
                pitch = Mathf.Clamp(pitch + ((maxPitch - 1) / timeToMax * Time.deltaTime), 1, maxPitch);
                GameManager.instance.musicSource.pitch = pitch;
                // The mixer gets the inverse of the pitch, so pitch 2 sets MusicPitch to 0.5.
                GameManager.instance.audioMixer.SetFloat("MusicPitch", 1f / pitch);
            }
        }
    }
}
