/*
 * Runs an arcade minigame. StartPlaying spends a coin, switches to the minigame camera, fades the
 * volume in, blocks the player and starts the intro, which later activates the arcade player and
 * trees. FixedUpdate counts survival time as the score during a live round. DoDeath freezes the
 * score, plays the death animation, shows the final score and runs the replay dialogue. Replay
 * restarts the intro without spending a coin, and StopPlaying tears everything down and calls the
 * player's Kill 3.5 s later.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Unity.Cinemachine;
using DG.Tweening;
using TMPro;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.SceneManagement;

public class Arcade : MonoBehaviour
{
    public CinemachineCamera cineCam;
    public Volume gameVolume;
    public ArcadePlayer arcadePlayer;
    public ArcadeTree[] trees;
    public Transform title;
    public Transform gameOver;
    public AudioSource deathSound;
    public TMP_Text scoreboard;
    public GameObject finalScoreScreen;
    public TMP_Text finalScoreDisplay;
    public GameObject realTreeCircle;
    public InteractionTrigger interaction;
    /// <summary>
    /// Seconds survived in the current round. IntroSequence resets it, and both score displays
    /// truncate it to an int.
    /// </summary>
    private float timeSurvived;
    /// <summary>
    /// DeathSequence sets this to freeze the score, and StartPlaying and Replay clear it.
    /// </summary>
    [NonSerialized]
    public bool stopped;

    public void StartPlaying()
    {
        PlayerData.activeFile.coinCount--;
        stopped = false;
        arcadePlayer.transform.localPosition = Vector2.zero;
        cineCam.Priority.Enabled = true;
        // Tweens the volume weight to 1 over 0.5 s, and StopPlaying tweens it back to 0.
        DOTween.To(() => gameVolume.weight, x => gameVolume.weight = x, 1, 0.5f);
        // Only StopPlaying removes this blocker; death and replay leave it in place.
        PlayerController.instance.blockers.Add(this);
        stopped = false;
        StartCoroutine(IntroSequence());
    }

    public void Replay()
    {
        stopped = false;
        StartCoroutine(IntroSequence());
    }

    public void StopPlaying()
    {
        interaction.enabled = false;
        realTreeCircle.SetActive(true);
        cineCam.Priority.Enabled = false;
        DOTween.To(() => gameVolume.weight, x => gameVolume.weight = x, 0, 0.5f);
        PlayerController.instance.blockers.Remove(this);
        arcadePlayer.gameObject.SetActive(false);
        foreach (ArcadeTree t in trees)
        {
            t.gameObject.SetActive(false);
        }
        StartCoroutine(KillAfterTime());
    }
    void FixedUpdate()
    {
        // The score advances only in a live round. The arcade player is inactive during the intro
        // and after death, and stopped covers the 0.5 s spin before it is hidden. For example,
        // 12.7 s survived shows SCORE 12.
        if (!arcadePlayer.gameObject.activeInHierarchy || stopped) return;
        timeSurvived += Time.fixedDeltaTime;
        scoreboard.SetText($"SCORE {(int)timeSurvived}");
    }

    /// <summary>
    /// Resets score and screens, waits 1 s, slides the title down over 2 s, then 3 s after the
    /// title appears starts the round.
    /// </summary>
    IEnumerator IntroSequence()
    {
        finalScoreScreen.SetActive(false);
        scoreboard.gameObject.SetActive(false);
        timeSurvived = 0;
        gameOver.gameObject.SetActive(false);
        yield return new WaitForSeconds(1);
        title.gameObject.SetActive(true);
        title.transform.localPosition = Vector3.up * 4;
        title.transform.DOLocalMove(Vector3.zero, 2);
        yield return new WaitForSeconds(3);
        scoreboard.gameObject.SetActive(true);
        title.gameObject.SetActive(false);
        arcadePlayer.dead = false;
        arcadePlayer.transform.localPosition = Vector3.zero;
        arcadePlayer.gameObject.SetActive(true);
        foreach (ArcadeTree t in trees)
        {
            t.Activate();
        }
    }

    public void DoDeath()
    {
        StartCoroutine(DeathSequence());
    }

    IEnumerator DeathSequence()
    {
        stopped = true;
        deathSound.Play();
        // Spins a full turn in 0.5 s. FastBeyond360 makes the tween travel the whole 360 degrees
        // instead of treating it as no rotation.
        arcadePlayer.transform.DOLocalRotate(new Vector3(0, 0, 360), 0.5f, RotateMode.FastBeyond360);
        yield return new WaitForSeconds(0.5f);
        arcadePlayer.gameObject.SetActive(false);
        yield return new WaitForSeconds(0.2f);
        foreach (ArcadeTree t in trees)
        {
            t.gameObject.SetActive(false);
        }
        gameOver.gameObject.SetActive(true);
        yield return new WaitForSeconds(1);
        gameOver.gameObject.SetActive(false);
        // Uses the same truncation as the scoreboard, so both show the same number.
        finalScoreDisplay.text = ((int)timeSurvived).ToString();
        finalScoreScreen.SetActive(true);
        yield return new WaitForSeconds(2);
        GameManager.instance.RunDialogue("replayArcade");
    }

    IEnumerator KillAfterTime()
    {
        // Waits 3.5 s, longer than the 0.5 s camera and volume fades started in StopPlaying,
        // before calling Kill.
        yield return new WaitForSeconds(3.5f);
        PlayerController.instance.Kill();
    }
}
