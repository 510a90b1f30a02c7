using UnityEngine;

/// <summary>
/// A hat item whose identity is its index in GameSettings.hats, which is also the index into
/// hatStates.
/// </summary>
[CreateAssetMenu(fileName = "HatSO", menuName = "Scriptable Objects/HatSO")]
public class HatSO : ItemSO
{
	public Hat prefab;
	public Vector3 hairCutoffPoint;
	public Vector3 hairCutoffNormal;
	public bool hideNose;
	
	public override void GetItem()
	{
		// IndexOf returns -1 for a hat missing from settings, which then reaches SetHat.
		var index = System.Array.IndexOf(GameManager.instance.settings.hats, this);
		PlayerData.activeFile.SetHatState(this, HatState.Found);
		// Recorded as the current hat so it is still worn after a respawn.
		PlayerData.activeFile.currentHat = index;
		PlayerController.instance.SetHat(index);
	}
	
	public override bool HasItem()
	{
		var index = System.Array.IndexOf(GameManager.instance.settings.hats, this);
		// Any state except NotFound, including Lost, counts as already owned.
		return PlayerData.activeFile.hatStates[index] != HatState.NotFound;
	}
}
