/*
 * Kills the player with automatic respawn turned off and turns on the assigned camera's priority
 * setting.
 */
using Unity.Cinemachine;
using UnityEngine;

public class PeakFallZone : MonoBehaviour
{
    public CinemachineCamera cam;

    public void Fall()
    {
        PlayerController.instance.autoRespawn = false;
        PlayerController.instance.Kill();
        cam.Priority.Enabled = true;
    }
}
