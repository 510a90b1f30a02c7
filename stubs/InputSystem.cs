// Stand-in for Unity's Input System package (UnityEngine.InputSystem): action assets, maps, actions, bindings with overrides, device-change events; input is simulated by the host.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace UnityEngine.InputSystem
{
    public enum InputActionType { Value, Button, PassThrough }

    public enum InputActionPhase { Disabled, Waiting, Started, Performed, Canceled }

    public enum InputDeviceChange { Added, Removed, Disconnected, Reconnected, Enabled, Disabled, UsageChanged, ConfigurationChanged, SoftReset, HardReset }

    public static class InputSystem
    {
        static InputActionAsset s_Actions;

        static InputSystem()
        {
            Host.onReset += () => onDeviceChange = null;
        }

        /// <summary>The project-wide actions; assigning enables the new asset and disables the old one.</summary>
        public static InputActionAsset actions
        {
            get { return s_Actions; }
            set
            {
                if (ReferenceEquals(s_Actions, value)) return;
                if (!ReferenceEquals(s_Actions, null)) s_Actions.Disable();
                s_Actions = value;
                if (!ReferenceEquals(value, null)) value.Enable();
            }
        }

        public static event Action<InputDevice, InputDeviceChange> onDeviceChange;

        /// <summary>Stand-in only: reports a device change to the onDeviceChange listeners.</summary>
        public static void RaiseDeviceChange(InputDevice device, InputDeviceChange change)
        {
            onDeviceChange?.Invoke(device, change);
        }
    }

    public class InputDevice
    {
        static int s_NextId = 1;

        public string name { get; }
        /// <summary>
        /// displayName simply repeats name in this stub; in Unity it comes from the device
        /// description and can differ from the internal name.
        /// </summary>
        public string displayName => name;
        public int deviceId { get; }

        public InputDevice() : this("Device") { }

        /// <summary>Stand-in only: a device with the given name.</summary>
        public InputDevice(string name)
        {
            this.name = name;
            // Ids here are counted up from 1 as devices are constructed and are never reused; in
            // Unity a device gets its id from the input system when it is added.
            deviceId = s_NextId++;
        }

        public override string ToString() => name;
    }

    public struct InputControlScheme
    {
        public string name { get; }
        public string bindingGroup { get; }

        public InputControlScheme(string name, string bindingGroup = null)
        {
            this.name = name;
            this.bindingGroup = string.IsNullOrEmpty(bindingGroup) ? name : bindingGroup;
        }

        public override string ToString() => name;
    }

    public struct InputBinding
    {
        public string name { get; set; }
        public Guid id { get; set; }
        public string path { get; set; }
        public string overridePath { get; set; }
        public string effectivePath => overridePath ?? path;
        public string groups { get; set; }
        public string action { get; set; }
        public bool isComposite { get; set; }
        public bool isPartOfComposite { get; set; }

        public InputBinding(string path, string action = null, string groups = null, string name = null)
        {
            this.path = path;
            this.action = action;
            this.groups = groups;
            this.name = name;
            id = Guid.Empty;
            overridePath = null;
            isComposite = false;
            isPartOfComposite = false;
        }

        public static InputBinding MaskByGroup(string group)
        {
            return new InputBinding { groups = group };
        }

        /// <summary>True if every field set in this mask matches the binding (groups: any shared group).</summary>
        public bool Matches(InputBinding binding)
        {
            if (name != null && !string.Equals(name, binding.name, StringComparison.OrdinalIgnoreCase)) return false;
            if (id != Guid.Empty && id != binding.id) return false;
            if (path != null && !string.Equals(path, binding.path, StringComparison.OrdinalIgnoreCase)) return false;
            if (action != null && !string.Equals(action, binding.action, StringComparison.OrdinalIgnoreCase)) return false;
            if (groups != null)
            {
                var have = SplitGroups(binding.groups);
                if (!SplitGroups(groups).Any(g => have.Contains(g, StringComparer.OrdinalIgnoreCase))) return false;
            }
            return true;
        }

        static string[] SplitGroups(string groups)
        {
            return (groups ?? "").Split(';', StringSplitOptions.RemoveEmptyEntries);
        }

        public override string ToString() => $"{action}:{effectivePath}";
    }

    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> maps = new List<InputActionMap>();
        internal readonly List<InputControlScheme> schemes = new List<InputControlScheme>();

        public IReadOnlyList<InputActionMap> actionMaps => maps;
        public IReadOnlyList<InputControlScheme> controlSchemes => schemes;
        public IEnumerable<InputBinding> bindings => maps.SelectMany(m => m.bindings);
        public bool enabled => maps.Any(m => m.enabled);

        /// <summary>Builds an asset from the Input System's .inputactions JSON (maps, actions, bindings, controlSchemes).</summary>
        public static InputActionAsset FromJson(string json)
        {
            var root = JObject.Parse(json);
            var asset = ScriptableObject.CreateInstance<InputActionAsset>();
            asset.name = (string)root["name"] ?? "";
            foreach (var jm in (root["maps"] as JArray) ?? new JArray())
            {
                var map = asset.AddActionMap((string)jm["name"]);
                foreach (var ja in (jm["actions"] as JArray) ?? new JArray())
                {
                    var type = Enum.TryParse((string)ja["type"], true, out InputActionType t) ? t : InputActionType.Value;
                    map.AddAction((string)ja["name"], type, expectedControlLayout: (string)ja["expectedControlType"]);
                }
                foreach (var jb in (jm["bindings"] as JArray) ?? new JArray())
                {
                    var action = map.FindAction((string)jb["action"] ?? "", true);
                    var b = new InputBinding((string)jb["path"], action.name, (string)jb["groups"], (string)jb["name"])
                    {
                        isComposite = (bool?)jb["isComposite"] ?? false,
                        isPartOfComposite = (bool?)jb["isPartOfComposite"] ?? false,
                    };
                    if (Guid.TryParse((string)jb["id"], out Guid id)) b.id = id;
                    action.AddBindingInternal(b);
                }
            }
            foreach (var js in (root["controlSchemes"] as JArray) ?? new JArray())
                asset.schemes.Add(new InputControlScheme((string)js["name"], (string)js["bindingGroup"]));
            return asset;
        }

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            var map = maps.FirstOrDefault(m => string.Equals(m.name, nameOrId, StringComparison.OrdinalIgnoreCase));
            if (map == null && throwIfNotFound) throw new ArgumentException($"Cannot find action map '{nameOrId}' in '{name}'");
            return map;
        }

        /// <summary>Finds "Map/Action" or the first action with that name in any map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            InputAction found = null;
            int slash = actionNameOrId?.IndexOf('/') ?? -1;
            if (slash >= 0)
                found = FindActionMap(actionNameOrId.Substring(0, slash))?.FindAction(actionNameOrId.Substring(slash + 1));
            else
                found = maps.Select(m => m.FindAction(actionNameOrId)).FirstOrDefault(a => a != null);
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'");
            return found;
        }

        public void Enable() { foreach (var m in maps) m.Enable(); }
        public void Disable() { foreach (var m in maps) m.Disable(); }
    }

    public class InputActionMap
    {
        internal readonly List<InputAction> actionList = new List<InputAction>();

        public string name { get; }
        public InputActionAsset asset { get; internal set; }
        public IReadOnlyList<InputAction> actions => actionList;
        public IReadOnlyList<InputBinding> bindings => actionList.SelectMany(a => a.bindings).ToList();
        public bool enabled => actionList.Any(a => a.enabled);

        public InputActionMap(string name = null)
        {
            this.name = name;
        }

        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            var found = actionList.FirstOrDefault(a => string.Equals(a.name, actionNameOrId, StringComparison.OrdinalIgnoreCase));
            if (found == null && throwIfNotFound) throw new ArgumentException($"No action '{actionNameOrId}' in map '{name}'");
            return found;
        }

        public void Enable() { foreach (var a in actionList) a.Enable(); }
        public void Disable() { foreach (var a in actionList) a.Disable(); }

        public override string ToString() => asset != null ? $"{asset.name}:{name}" : name;
    }

    public class InputAction
    {
        // Enabled actions receive simulated input; actions with per-frame flags set get cleared at frame end.
        static readonly List<InputAction> s_Enabled = new List<InputAction>();
        static readonly List<InputAction> s_Flagged = new List<InputAction>();

        static InputAction()
        {
            Host.onFrameEnd += ClearFrameFlags;
            Host.onReset += ResetAll;
        }

        internal readonly List<InputBinding> bindingList = new List<InputBinding>();
        object value;
        bool wasPressed, wasReleased, wasPerformed;

        public string name { get; }
        public InputActionType type { get; }
        public string expectedControlType { get; set; }
        public InputActionMap actionMap { get; internal set; }
        public IReadOnlyList<InputBinding> bindings => bindingList;
        public bool enabled { get; private set; }
        /// <summary>
        /// The phase here is only ever Disabled, Waiting or Performed, so Started and Canceled
        /// never show; in Unity an action can stay in Started, for instance while a hold
        /// interaction is running.
        /// </summary>
        public InputActionPhase phase => !enabled ? InputActionPhase.Disabled : value != null ? InputActionPhase.Performed : InputActionPhase.Waiting;
        public bool triggered => enabled && wasPerformed;

        public event Action<CallbackContext> started;
        public event Action<CallbackContext> performed;
        public event Action<CallbackContext> canceled;

        public InputAction(string name = null, InputActionType type = default, string binding = null, string expectedControlType = null)
        {
            this.name = name;
            this.type = type;
            this.expectedControlType = expectedControlType;
            if (binding != null) this.AddBinding(binding);
        }

        public void Enable()
        {
            if (enabled) return;
            enabled = true;
            s_Enabled.Add(this);
        }

        /// <summary>Disabling an actuated action cancels it.</summary>
        public void Disable()
        {
            if (!enabled) return;
            if (value != null) Actuate(null);
            enabled = false;
            s_Enabled.Remove(this);
        }

        public TValue ReadValue<TValue>() where TValue : struct
        {
            if (!enabled || value == null) return default;
            if (value is TValue v) return v;
            throw new InvalidOperationException($"Cannot read value of type {typeof(TValue).Name} from action '{name}' holding a {value.GetType().Name}");
        }

        public bool IsPressed() => enabled && value != null;
        public bool WasPressedThisFrame() => enabled && wasPressed;
        public bool WasReleasedThisFrame() => enabled && wasReleased;
        public bool WasPerformedThisFrame() => enabled && wasPerformed;

        /// <summary>Stand-in only: presses the control behind this action (value 1f).</summary>
        public void Press() => Send(1f);

        /// <summary>Stand-in only: releases the control behind this action.</summary>
        public void Release() => Send(null);

        /// <summary>Stand-in only: sets the control's value (default(T) = released).</summary>
        public void SetValue<T>(T newValue) where T : struct
        {
            Send(EqualityComparer<T>.Default.Equals(newValue, default) ? null : (object)newValue);
        }

        // Like a device, the input reaches this action and every enabled action with the same map and action name
        // (for instance the copies in separately constructed wrappers of the same asset).
        void Send(object newValue)
        {
            // Input reaches actions only by matching map and action names. Bindings, overrides and
            // groups are never consulted here, whereas in Unity an action receives input only from
            // controls that match its effective binding paths.
            var targets = new List<InputAction> { this };
            targets.AddRange(s_Enabled.Where(a => a != this && SameControl(a)));
            foreach (var a in targets)
                if (a.enabled) a.Actuate(newValue);
        }

        bool SameControl(InputAction other)
        {
            return string.Equals(other.name, name, StringComparison.OrdinalIgnoreCase)
                && string.Equals(other.actionMap?.name, actionMap?.name, StringComparison.OrdinalIgnoreCase);
        }

        void Actuate(object newValue)
        {
            object old = value;
            if (Equals(old, newValue)) return;
            value = newValue;
            if (!s_Flagged.Contains(this)) s_Flagged.Add(this);
            // The action type is ignored in this stub. SetValue(0.5f) followed by SetValue(0.8f)
            // raises performed twice, while a Unity Button action performs only once per press,
            // when the press threshold is crossed.
            if (newValue != null)
            {
                if (old == null)
                {
                    wasPressed = true;
                    started?.Invoke(new CallbackContext(this, InputActionPhase.Started, newValue));
                }
                wasPerformed = true;
                performed?.Invoke(new CallbackContext(this, InputActionPhase.Performed, newValue));
            }
            else
            {
                wasReleased = true;
                canceled?.Invoke(new CallbackContext(this, InputActionPhase.Canceled, null));
            }
        }

        internal void AddBindingInternal(InputBinding b)
        {
            b.action = name;
            if (b.id == Guid.Empty)
            {
                // Stable id per map/action/index, so overrides saved from one copy of an asset load into another.
                var hash = MD5.HashData(Encoding.UTF8.GetBytes($"{actionMap?.name}/{name}/{bindingList.Count}"));
                // Unity gives a binding without an id a fresh random Guid instead. Here the same
                // map, action and index always hash to the same id, in every copy of the asset.
                b.id = new Guid(hash);
            }
            bindingList.Add(b);
        }

        internal void SetOverride(int index, string overridePath)
        {
            var b = bindingList[index];
            b.overridePath = overridePath;
            bindingList[index] = b;
        }

        static void ClearFrameFlags()
        {
            foreach (var a in s_Flagged) a.wasPressed = a.wasReleased = a.wasPerformed = false;
            s_Flagged.Clear();
        }

        // Host.Reset: every action is disabled and cleared except the project-wide asset, which is kept enabled
        // with its values, overrides and callbacks cleared.
        static void ResetAll()
        {
            var keep = InputSystem.actions;
            foreach (var a in s_Enabled.ToList())
            {
                a.value = null;
                a.wasPressed = a.wasReleased = a.wasPerformed = false;
                if (!ReferenceEquals(keep, null) && a.actionMap != null && ReferenceEquals(a.actionMap.asset, keep)) continue;
                a.enabled = false;
                s_Enabled.Remove(a);
            }
            s_Flagged.Clear();
            if (!ReferenceEquals(keep, null))
            {
                foreach (var map in keep.maps)
                    foreach (var a in map.actionList)
                    {
                        a.started = a.performed = a.canceled = null;
                        a.RemoveAllBindingOverrides();
                    }
                keep.Enable();
            }
        }

        public override string ToString() => actionMap != null ? $"{actionMap.name}/{name}" : name;

        public struct CallbackContext
        {
            readonly object value;

            public InputAction action { get; }
            public InputActionPhase phase { get; }
            public bool started => phase == InputActionPhase.Started;
            public bool performed => phase == InputActionPhase.Performed;
            public bool canceled => phase == InputActionPhase.Canceled;

            internal CallbackContext(InputAction action, InputActionPhase phase, object value)
            {
                this.action = action;
                this.phase = phase;
                this.value = value;
            }

            public TValue ReadValue<TValue>() where TValue : struct
            {
                if (value == null) return default;
                if (value is TValue v) return v;
                throw new InvalidOperationException($"Cannot read value of type {typeof(TValue).Name} from action '{action?.name}'");
            }

            public bool ReadValueAsButton() => value != null;
        }
    }

    /// <summary>Building assets in code (Unity's InputActionSetupExtensions).</summary>
    public static class InputActionSetupExtensions
    {
        public static InputActionMap AddActionMap(this InputActionAsset asset, string name)
        {
            if (asset.FindActionMap(name) != null) throw new InvalidOperationException($"Map '{name}' already exists");
            var map = new InputActionMap(name);
            asset.AddActionMap(map);
            return map;
        }

        public static void AddActionMap(this InputActionAsset asset, InputActionMap map)
        {
            map.asset = asset;
            asset.maps.Add(map);
        }

        public static InputAction AddAction(this InputActionMap map, string name, InputActionType type = default, string binding = null,
            string interactions = null, string processors = null, string groups = null, string expectedControlLayout = null)
        {
            if (map.FindAction(name) != null) throw new InvalidOperationException($"Action '{name}' already exists in map '{map.name}'");
            // The interactions and processors arguments are dropped in this stub; Unity stores
            // them on the new action or binding.
            var action = new InputAction(name, type, null, expectedControlLayout) { actionMap = map };
            map.actionList.Add(action);
            if (binding != null) action.AddBinding(binding, groups: groups);
            return action;
        }

        public static BindingSyntax AddBinding(this InputAction action, string path, string interactions = null, string processors = null, string groups = null)
        {
            // The interactions and processors arguments are dropped here; Unity keeps them on the
            // binding.
            action.AddBindingInternal(new InputBinding(path, action.name, groups));
            return new BindingSyntax(action);
        }

        public static CompositeSyntax AddCompositeBinding(this InputAction action, string composite, string interactions = null, string processors = null)
        {
            action.AddBindingInternal(new InputBinding(composite, action.name, null, composite) { isComposite = true });
            return new CompositeSyntax(action);
        }

        public static void AddControlScheme(this InputActionAsset asset, InputControlScheme controlScheme)
        {
            asset.schemes.Add(controlScheme);
        }

        /// <summary>
        /// Unity's overload that takes a name returns a syntax object for adding device
        /// requirements; this one returns nothing.
        /// </summary>
        public static void AddControlScheme(this InputActionAsset asset, string name)
        {
            asset.schemes.Add(new InputControlScheme(name));
        }

        public struct BindingSyntax
        {
            readonly InputAction action;
            internal BindingSyntax(InputAction action) { this.action = action; }

            public BindingSyntax WithGroup(string group)
            {
                int i = action.bindingList.Count - 1;
                var b = action.bindingList[i];
                b.groups = string.IsNullOrEmpty(b.groups) ? group : b.groups + ";" + group;
                action.bindingList[i] = b;
                return this;
            }
        }

        public struct CompositeSyntax
        {
            readonly InputAction action;
            internal CompositeSyntax(InputAction action) { this.action = action; }

            public CompositeSyntax With(string name, string binding, string groups = null, string processors = null)
            {
                action.AddBindingInternal(new InputBinding(binding, action.name, groups, name) { isPartOfComposite = true });
                return this;
            }
        }
    }

    /// <summary>Binding overrides (Unity's InputActionRebindingExtensions).</summary>
    public static class InputActionRebindingExtensions
    {
        public static void ApplyBindingOverride(this InputAction action, int bindingIndex, string path)
        {
            action.SetOverride(bindingIndex, path);
        }

        /// <summary>Overrides every binding of the action in the given group and/or with the given original path.</summary>
        public static void ApplyBindingOverride(this InputAction action, string newPath, string group = null, string path = null)
        {
            var mask = new InputBinding { groups = group, path = path };
            for (int i = 0; i < action.bindingList.Count; i++)
                if (mask.Matches(action.bindingList[i])) action.SetOverride(i, newPath);
        }

        public static void RemoveBindingOverride(this InputAction action, int bindingIndex)
        {
            action.SetOverride(bindingIndex, null);
        }

        public static void RemoveBindingOverride(this InputAction action, InputBinding bindingMask)
        {
            for (int i = 0; i < action.bindingList.Count; i++)
                if (bindingMask.Matches(action.bindingList[i])) action.SetOverride(i, null);
        }

        public static void RemoveAllBindingOverrides(this InputAction action)
        {
            for (int i = 0; i < action.bindingList.Count; i++) action.SetOverride(i, null);
        }

        public static void RemoveAllBindingOverrides(this InputActionMap map)
        {
            foreach (var a in map.actionList) a.RemoveAllBindingOverrides();
        }

        public static void RemoveAllBindingOverrides(this InputActionAsset asset)
        {
            foreach (var m in asset.maps) m.RemoveAllBindingOverrides();
        }

        /// <summary>{"bindings":[{"action":"Map/Action","id":"guid","path":"override"}]} for every overridden binding.</summary>
        public static string SaveBindingOverridesAsJson(this InputActionAsset asset)
        {
            var list = new JArray();
            foreach (var m in asset.maps)
                foreach (var a in m.actionList)
                    foreach (var b in a.bindingList)
                        if (b.overridePath != null)
                            list.Add(new JObject { ["action"] = $"{m.name}/{a.name}", ["id"] = b.id.ToString(), ["path"] = b.overridePath });
            return new JObject { ["bindings"] = list }.ToString(Newtonsoft.Json.Formatting.None);
        }

        /// <summary>Applies saved overrides, matched by binding id (existing overrides are removed first unless told not to).</summary>
        public static void LoadBindingOverridesFromJson(this InputActionAsset asset, string json, bool removeExisting = true)
        {
            if (removeExisting) asset.RemoveAllBindingOverrides();
            foreach (var entry in (JObject.Parse(json)["bindings"] as JArray) ?? new JArray())
            {
                if (!Guid.TryParse((string)entry["id"], out Guid id)) continue;
                foreach (var m in asset.maps)
                    foreach (var a in m.actionList)
                        for (int i = 0; i < a.bindingList.Count; i++)
                            if (a.bindingList[i].id == id) a.SetOverride(i, (string)entry["path"]);
            }
        }
    }
}
