// Stand-in for InputActionAsset (Input System package): the action maps of a project, read from the package's JSON form (maps, actions, bindings and composites).
using System;
using System.Collections.Generic;
using System.Text.Json;
using UnityEngine;

namespace UnityEngine.InputSystem
{
    public class InputActionAsset : ScriptableObject
    {
        internal readonly List<InputActionMap> m_Maps = new List<InputActionMap>();

        public IReadOnlyList<InputActionMap> actionMaps => m_Maps;

        public static InputActionAsset FromJson(string json)
        {
            var asset = CreateInstance<InputActionAsset>();
            using JsonDocument doc = JsonDocument.Parse(json);
            JsonElement root = doc.RootElement;
            asset.name = Str(root, "name");
            if (!root.TryGetProperty("maps", out JsonElement maps)) return asset;
            foreach (JsonElement m in maps.EnumerateArray())
            {
                var map = new InputActionMap(Str(m, "name")) { m_Asset = asset };
                if (m.TryGetProperty("actions", out JsonElement actions))
                    foreach (JsonElement a in actions.EnumerateArray())
                    {
                        Enum.TryParse(Str(a, "type"), true, out InputActionType type);
                        map.m_Actions.Add(new InputAction(Str(a, "name"), type) { m_ActionMap = map, m_Id = Str(a, "id"), m_Interactions = Str(a, "interactions") });
                    }
                if (m.TryGetProperty("bindings", out JsonElement bindings))
                    foreach (JsonElement b in bindings.EnumerateArray())
                    {
                        InputAction action = map.FindAction(Str(b, "action"));
                        // A binding naming no action of the map is dropped here, while the package
                        // keeps it. Processors and groups are kept only as text, and no processor
                        // changes a value read through the action, unlike the package.
                        action?.m_Bindings.Add(new InputBinding
                        {
                            name = Str(b, "name"), id = Str(b, "id"), path = Str(b, "path"), interactions = Str(b, "interactions"),
                            processors = Str(b, "processors"), groups = Str(b, "groups"), action = action.name,
                            isComposite = Bool(b, "isComposite"), isPartOfComposite = Bool(b, "isPartOfComposite")
                        });
                    }
                asset.m_Maps.Add(map);
            }
            return asset;
        }

        private static string Str(JsonElement e, string property) => e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.String ? v.GetString() : "";

        private static bool Bool(JsonElement e, string property) => e.TryGetProperty(property, out JsonElement v) && v.ValueKind == JsonValueKind.True;

        public InputActionMap FindActionMap(string nameOrId, bool throwIfNotFound = false)
        {
            // Maps are matched by name only; an id gives null here, unlike the package, which also
            // accepts a map's id.
            foreach (InputActionMap map in m_Maps)
                if (string.Equals(map.name, nameOrId, StringComparison.OrdinalIgnoreCase))
                    return map;
            if (throwIfNotFound)
                throw new ArgumentException($"No action map '{nameOrId}' in '{name}'", nameof(nameOrId));
            return null;
        }

        /// <summary>"Map/Action", or an action name looked up in every map.</summary>
        public InputAction FindAction(string actionNameOrId, bool throwIfNotFound = false)
        {
            int slash = actionNameOrId.IndexOf('/');
            if (slash >= 0)
                return FindActionMap(actionNameOrId.Substring(0, slash), throwIfNotFound)?.FindAction(actionNameOrId.Substring(slash + 1), throwIfNotFound);
            foreach (InputActionMap map in m_Maps)
            {
                InputAction action = map.FindAction(actionNameOrId);
                if (action != null) return action;
            }
            if (throwIfNotFound)
                throw new ArgumentException($"No action '{actionNameOrId}' in '{name}'", nameof(actionNameOrId));
            return null;
        }
    }
}
