/*
 * Squashes the object by flatScale in a timed flatten, hold and restore cycle, invoking onFlat
 * once fully flat. Calls made while a cycle runs are ignored.
 */
using System.Collections;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;

public class FlattenTree : MonoBehaviour
{
    public float flattenTime = 0.4f;
    public float stayFlatTime = 0.4f;
    public float unflattenTime = 1f;

    public Vector3 flatScale;

    public UnityEvent onFlat;

    private bool flattening;
    private Vector3 startScale;

    void Start()
    {
        // Captured once at Start, so the restore target ignores scale changes made later.
        startScale = transform.localScale;
    }

    public void Flatten()
    {
        if (!flattening)
        {
            StartCoroutine(DoFlattening());
        }
    }

    IEnumerator DoFlattening()
    {       
        flattening = true;
        // Multiplies the starting scale per axis. For example, a start of (1,2,1) with flatScale
        // (1.5,0.2,1.5) gives (1.5,0.4,1.5).
        Vector3 s = new Vector3(startScale.x * flatScale.x, startScale.y * flatScale.y, startScale.z * flatScale.z);
        transform.DOScale(s, flattenTime);
        yield return new WaitForSeconds(flattenTime);
        onFlat.Invoke();
        yield return new WaitForSeconds(stayFlatTime);
        // Restoring takes unflattenTime, and another flatten can begin once it is done.
        transform.DOScale(startScale, unflattenTime);
        yield return new WaitForSeconds(unflattenTime);
        flattening = false;
    }
}
