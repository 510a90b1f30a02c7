/*
 * Clears runtime binding overrides on an input action asset, either for every binding or only for
 * bindings in the group named by targetControlScheme.
 */
using UnityEngine;
using UnityEngine.InputSystem;

public class ResetDeviceBindings : MonoBehaviour
{
    [SerializeField] private InputActionAsset inputActions;
    [SerializeField] private string targetControlScheme;
 
    
    public void ResetAllBindings() {
 
        foreach (var actionMap in inputActions.actionMaps)
        {
            actionMap.RemoveAllBindingOverrides();
        }
    }

    public void ResetControlSchemeBinding() {
        
        foreach (var actionMap in inputActions.actionMaps)
        {
            foreach (var action in actionMap.actions)
            {
                // MaskByGroup limits removal to bindings tagged with that control scheme's group.
                action.RemoveBindingOverride(InputBinding.MaskByGroup(targetControlScheme));
            }
        }
    }
}
