/*
 * Runs the ending: 1.5 s after StartFall it enables the fall camera's priority, 3 s later it
 * starts a 3 s fade of the canvas group to full opacity, then loads the "end" scene.
 */
using System.Collections;
using Unity.Cinemachine;
using DG.Tweening;
using UnityEngine;
using UnityEngine.SceneManagement;

public class FallingSequence : MonoBehaviour
{
    public CinemachineCamera fallCam;
    public CanvasGroup fade;
    public void StartFall()
    {
        StartCoroutine(DoFall());
    }

    IEnumerator DoFall()
    {
        yield return new WaitForSeconds(1.5f);
        fallCam.Priority.Enabled = true;
        yield return new WaitForSeconds(3f);
        fade.DOFade(1,3).SetEase(Ease.InCubic);
        yield return new WaitForSeconds(3f);
        SceneManager.LoadSceneAsync("end");
    }
}
