/*
 * Base item asset: GetItem does nothing and HasItem returns false unless a subclass overrides
 * them.
 */
using UnityEngine;

[CreateAssetMenu(fileName = "ItemSO", menuName = "Scriptable Objects/ItemSO")]
public class ItemSO : ScriptableObject
{
	public string itemName;
	public Sprite icon;
	public GameObject getPrefab;
	
	public virtual void GetItem()
	{
		
	}
	
	public virtual bool HasItem()
	{
		return false;
	}
}
