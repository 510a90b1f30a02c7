/*
 * Pairs a button with its text label so spawned copies can be filled in.
 */
using TMPro;
using UnityEngine;
using UnityEngine.Events;

public class LabeledButton : MonoBehaviour
{
	public CustomButton btn;
	public TMP_Text label;
}
