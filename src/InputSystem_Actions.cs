using UnityEngine.InputSystem;

/// <summary>
/// Wrapper of the game's input actions asset, in the form the Input System generates: the asset's
/// data is the JSON below, and the Player map is reached through typed properties.
/// </summary>
public class InputSystem_Actions
{
    public InputActionAsset asset { get; }

    public InputSystem_Actions()
    {
        // The binding "groups" must name a control scheme below. The reset buttons reset by these
        // same scheme names. The four WASD parts must directly follow their 2DVector composite
        // entry, because parts attach to the composite before them.
        asset = InputActionAsset.FromJson(@"{
    ""name"": ""InputSystem_Actions"",
    ""maps"": [
        {
            ""name"": ""Player"",
            ""actions"": [
                { ""name"": ""Move"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" },
                { ""name"": ""Interact"", ""type"": ""Button"" },
                { ""name"": ""Chop"", ""type"": ""Button"" },
                { ""name"": ""Pause"", ""type"": ""Button"" },
                { ""name"": ""CharacterCreatorTurn"", ""type"": ""Value"", ""expectedControlType"": ""Vector2"" }
            ],
            ""bindings"": [
                { ""path"": ""<Gamepad>/leftStick"", ""action"": ""Move"", ""groups"": ""Gamepad"" },
                { ""name"": ""WASD"", ""path"": ""2DVector"", ""action"": ""Move"", ""isComposite"": true },
                { ""name"": ""up"", ""path"": ""<Keyboard>/w"", ""action"": ""Move"", ""groups"": ""Keyboard&Mouse"", ""isPartOfComposite"": true },
                { ""name"": ""down"", ""path"": ""<Keyboard>/s"", ""action"": ""Move"", ""groups"": ""Keyboard&Mouse"", ""isPartOfComposite"": true },
                { ""name"": ""left"", ""path"": ""<Keyboard>/a"", ""action"": ""Move"", ""groups"": ""Keyboard&Mouse"", ""isPartOfComposite"": true },
                { ""name"": ""right"", ""path"": ""<Keyboard>/d"", ""action"": ""Move"", ""groups"": ""Keyboard&Mouse"", ""isPartOfComposite"": true },
                { ""path"": ""<Gamepad>/buttonSouth"", ""action"": ""Interact"", ""groups"": ""Gamepad"" },
                { ""path"": ""<Keyboard>/e"", ""action"": ""Interact"", ""groups"": ""Keyboard&Mouse"" },
                { ""path"": ""<Gamepad>/buttonWest"", ""action"": ""Chop"", ""groups"": ""Gamepad"" },
                { ""path"": ""<Mouse>/leftButton"", ""action"": ""Chop"", ""groups"": ""Keyboard&Mouse"" },
                { ""path"": ""<Gamepad>/start"", ""action"": ""Pause"", ""groups"": ""Gamepad"" },
                { ""path"": ""<Keyboard>/escape"", ""action"": ""Pause"", ""groups"": ""Keyboard&Mouse"" },
                { ""path"": ""<Gamepad>/rightStick"", ""action"": ""CharacterCreatorTurn"", ""groups"": ""Gamepad"" },
                { ""path"": ""<Mouse>/delta"", ""action"": ""CharacterCreatorTurn"", ""groups"": ""Keyboard&Mouse"" }
            ]
        }
    ],
    ""controlSchemes"": [
        { ""name"": ""Keyboard&Mouse"", ""bindingGroup"": ""Keyboard&Mouse"" },
        { ""name"": ""Gamepad"", ""bindingGroup"": ""Gamepad"" }
    ]
}");
        // With throwIfNotFound true, a renamed or missing "Player" map throws here, at
        // construction, instead of yielding null later.
        Player = new PlayerActions(asset.FindActionMap("Player", true));
    }

    public PlayerActions Player { get; }

    /// <summary>
    /// Only CharacterCreatorTurn has a typed property. Enable and Disable switch every action in
    /// the map at once.
    /// </summary>
    public class PlayerActions
    {
        private readonly InputActionMap map;

        public PlayerActions(InputActionMap map)
        {
            this.map = map;
            // This also throws at construction if the action is missing.
            CharacterCreatorTurn = map.FindAction("CharacterCreatorTurn", true);
        }

        public InputAction CharacterCreatorTurn { get; }

        public void Enable() => map.Enable();
        public void Disable() => map.Disable();
    }
}
