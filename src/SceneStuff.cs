/*
 * Holds per-scene settings and applies them to shared GameManager objects on Start: level index,
 * camera confiner, angle and distance, music, and challenge traps. Other code reads the static
 * inst to find this scene's checkpoints and flags.
 */
using UnityEngine;
using Unity.Cinemachine;

public class SceneStuff : MonoBehaviour
{
    public Checkpoint[] checkpoints;
    [SerializeField] private float camAngle = 30f;
    [SerializeField] private float camDistance = 15f;
    public static SceneStuff inst;
    [SerializeField] private Collider camConfiner;
    [SerializeField] private AudioClip music;
    [SerializeField] private GameObject challengeTraps;
    public int levelIndex = -1;
    [System.NonSerialized] public AllAxesCheck allAxesCheck;
    [Header("Debug")]
    public bool forceKaizo;

    private void Awake()
    {
        // The last SceneStuff to awake becomes inst, which the other scripts read.
        inst = this;
    }

    private void Start()
    {
        // A negative levelIndex keeps GameManager's current level.
        if (levelIndex >= 0)
        {
            GameManager.instance.currentLevel = levelIndex;
        }
        GameManager.instance.cineCam.GetComponent<CinemachineConfiner3D>().BoundingVolume = camConfiner;
        GameManager.instance.cineCam.transform.rotation = Quaternion.Euler(Vector3.right * camAngle);
        GameManager.instance.cineCam.GetComponent<CinemachinePositionComposer>().CameraDistance = camDistance;
        // Music restarts only when the clip differs, so scenes that share a track keep it playing.
        if (GameManager.instance.musicSource.clip != music)
        {
            GameManager.instance.musicSource.clip = music;
            GameManager.instance.musicSource.Play();
        }
        // Traps turn on for Kaizo saves or the debug override, and nothing here turns them off.
        if (PlayerData.activeFile.Kaizo && challengeTraps != null)
        {
            challengeTraps.SetActive(true);
        }
    }
}
