// Stand-in for AssetDatabase (editor API): the assets of the project folder on disk (the current directory, as in the editor). A file or folder under it is an asset whose GUID is kept in its .meta file; scripts load as MonoScripts, Wavefront models (.obj) as their Mesh, ScriptableObjects (.asset) as their type with their serialized fields (JSON, under the header) and folders as DefaultAssets. Assets created here are kept in memory as loaded, their files written (again when saved dirty), and are found again by type ("t:Name") and name filters.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Object = UnityEngine.Object;

namespace UnityEditor
{
    public static class AssetDatabase
    {
        static readonly object s_Lock = new object();
        static readonly Dictionary<string, Object> s_AssetsByPath = new Dictionary<string, Object>();
        static readonly ConditionalWeakTable<Object, string> s_PathByAsset = new ConditionalWeakTable<Object, string>();

        static string FullPath(string path) => Path.Combine(Directory.GetCurrentDirectory(), path);

        /// <summary>Stand-in only: forgets what was loaded (another project was opened).</summary>
        internal static void Reset()
        {
            lock (s_Lock)
            {
                foreach (Object asset in s_AssetsByPath.Values)
                    s_PathByAsset.Remove(asset);
                s_AssetsByPath.Clear();
            }
        }

        public static void CreateAsset(Object asset, string path)
        {
            lock (s_Lock)
            {
                int slash = path.LastIndexOf('/');
                int dot = path.LastIndexOf('.');
                asset.name = dot > slash ? path.Substring(slash + 1, dot - slash - 1) : path.Substring(slash + 1);
                Register(asset, path);
                string full = FullPath(path);
                Directory.CreateDirectory(Path.GetDirectoryName(full));
                Write(asset, path);
                AssetPathToGUID(path);
            }
        }

        /// <summary>The header names the type and its script; a ScriptableObject's serialized fields follow as JSON (m_Data).</summary>
        static void Write(Object asset, string path)
        {
            string data = asset is ScriptableObject ? $"  m_Data: {JsonUtility.ToJson(asset)}\n" : "";
            File.WriteAllText(FullPath(path), $"%YAML 1.1\n--- !u!114\n{asset.GetType().Name}:\n  m_Name: {asset.name}\n  m_Script: {{fileID: 11500000, guid: {ScriptGuid(asset.GetType())}, type: 3}}\n{data}");
        }

        /// <summary>The ScriptableObject of the type the header names, its fields read from m_Data, then woken (Awake, OnEnable) as the engine does; null for another file.</summary>
        static Object ReadAsset(string[] lines)
        {
            string typeName = lines.Length > 2 ? lines[2].TrimEnd(':') : "";
            string data = lines.FirstOrDefault(l => l.StartsWith("  m_Data: "));
            Type type = TypeCache.AllTypes().FirstOrDefault(t => t.Name == typeName && typeof(ScriptableObject).IsAssignableFrom(t) && !t.IsAbstract);
            if (type == null || data == null) return null;
            var asset = (ScriptableObject)Activator.CreateInstance(type, true);
            JsonUtility.FromJsonOverwrite(data.Substring("  m_Data: ".Length), asset);
            asset.Send("Awake");
            asset.Send("OnEnable");
            return asset;
        }

        /// <summary>The object becomes a sub-asset of the asset at the path: it is found at that path, the main asset stays.</summary>
        public static void AddObjectToAsset(Object objectToAdd, string path)
        {
            lock (s_Lock)
            {
                s_PathByAsset.Remove(objectToAdd);
                s_PathByAsset.Add(objectToAdd, path);
            }
        }

        static void Register(Object asset, string path)
        {
            if (s_AssetsByPath.TryGetValue(path, out Object old)) s_PathByAsset.Remove(old);
            s_AssetsByPath[path] = asset;
            s_PathByAsset.Remove(asset);
            s_PathByAsset.Add(asset, path);
        }

        /// <summary>The GUID of the project script that declares the type, "0" when there is none.</summary>
        static string ScriptGuid(Type type)
        {
            foreach (string path in ProjectFiles(new[] { "Assets", "Packages" }))
                if (Path.GetFileNameWithoutExtension(path) == type.Name && path.EndsWith(".cs"))
                    return AssetPathToGUID(path);
            return "0";
        }

        /// <summary>Creates the folder and its .meta; returns the folder's GUID.</summary>
        public static string CreateFolder(string parentFolder, string newFolderName)
        {
            string path = parentFolder + "/" + newFolderName;
            Directory.CreateDirectory(FullPath(path));
            return AssetPathToGUID(path);
        }

        public static bool DeleteAsset(string path)
        {
            lock (s_Lock)
            {
                string full = FullPath(path);
                bool existed = s_AssetsByPath.Remove(path, out Object asset);
                if (existed) s_PathByAsset.Remove(asset);
                if (File.Exists(full))
                {
                    File.Delete(full);
                    existed = true;
                }
                else if (Directory.Exists(full))
                {
                    Directory.Delete(full, true);
                    existed = true;
                }
                if (File.Exists(full + ".meta")) File.Delete(full + ".meta");
                return existed;
            }
        }

        /// <summary>"Assets/New Foo.asset" if free, else "Assets/New Foo 1.asset", "... 2", and so on.</summary>
        public static string GenerateUniqueAssetPath(string path)
        {
            string extension = Path.GetExtension(path);
            string stem = path.Substring(0, path.Length - extension.Length);
            string candidate = path;
            for (int i = 1; Exists(candidate); i++)
                candidate = $"{stem} {i}{extension}";
            return candidate;
        }

        static bool Exists(string path)
        {
            lock (s_Lock)
                return s_AssetsByPath.ContainsKey(path) || File.Exists(FullPath(path)) || Directory.Exists(FullPath(path));
        }

        /// <summary>Imports what changed on disk: new files get their .meta, assets whose files are gone are forgotten.</summary>
        public static void Refresh()
        {
            lock (s_Lock)
            {
                foreach (string path in s_AssetsByPath.Keys.ToArray())
                    if (!File.Exists(FullPath(path)) && !Directory.Exists(FullPath(path)))
                    {
                        s_PathByAsset.Remove(s_AssetsByPath[path]);
                        s_AssetsByPath.Remove(path);
                    }
                foreach (string path in ProjectFiles(new[] { "Assets", "Packages" }))
                    AssetPathToGUID(path);
            }
        }

        /// <summary>Writes the .asset files of the assets marked dirty (a dirty sub-asset's main asset): they are no longer dirty.</summary>
        public static void SaveAssets()
        {
            lock (s_Lock)
                foreach (Object dirty in EditorUtility.ClearDirty())
                    if (s_PathByAsset.TryGetValue(dirty, out string path) && s_AssetsByPath.TryGetValue(path, out Object asset) && path.EndsWith(".asset"))
                        Write(asset, path);
        }

        /// <summary>
        /// GUIDs of the assets matching every term of the filter: "t:Type" matches the asset's type or a
        /// base type by name (case-insensitive, "t:prefab" for GameObjects, "t:script" for scripts, "t:folder" for
        /// folders); other words match the name. Assets created or loaded are searched, and the files and folders
        /// under the search folders (under Assets when none are given).
        /// </summary>
        public static string[] FindAssets(string filter) => FindAssets(filter, null);

        public static string[] FindAssets(string filter, string[] searchInFolders)
        {
            string[] terms = filter.Split(' ', StringSplitOptions.RemoveEmptyEntries);
            var paths = new SortedSet<string>(StringComparer.Ordinal);
            lock (s_Lock)
            {
                foreach (string path in s_AssetsByPath.Keys)
                    if (searchInFolders == null || searchInFolders.Any(f => path.StartsWith(f + "/")))
                        paths.Add(path);
                foreach (string path in ProjectFiles(searchInFolders ?? new[] { "Assets" }))
                    paths.Add(path);
                var found = new List<string>();
                foreach (string path in paths)
                    if (Array.TrueForAll(terms, term => Matches(path, term)))
                        found.Add(AssetPathToGUID(path));
                return found.ToArray();
            }
        }

        /// <summary>The asset paths of the files (not .meta) and folders under the folders, in the project on disk.</summary>
        static IEnumerable<string> ProjectFiles(string[] folders)
        {
            string root = Directory.GetCurrentDirectory();
            foreach (string folder in folders)
            {
                string full = FullPath(folder);
                if (!Directory.Exists(full)) continue;
                foreach (string entry in Directory.EnumerateFileSystemEntries(full, "*", SearchOption.AllDirectories))
                    if (!entry.EndsWith(".meta"))
                        yield return Path.GetRelativePath(root, entry).Replace('\\', '/');
            }
        }

        static bool Matches(string path, string term)
        {
            s_AssetsByPath.TryGetValue(path, out Object asset);
            string name = asset != null ? asset.name : Path.GetFileNameWithoutExtension(path);
            if (!term.StartsWith("t:", StringComparison.OrdinalIgnoreCase))
                return name.IndexOf(term, StringComparison.OrdinalIgnoreCase) >= 0;

            string typeName = term.Substring(2);
            if (asset == null)
            {
                // A file the stand-in cannot read is an asset of no type; scripts and folders it can.
                if (path.EndsWith(".cs")) return string.Equals(typeName, "script", StringComparison.OrdinalIgnoreCase) || string.Equals(typeName, nameof(MonoScript), StringComparison.OrdinalIgnoreCase);
                if (Directory.Exists(FullPath(path))) return string.Equals(typeName, "folder", StringComparison.OrdinalIgnoreCase) || string.Equals(typeName, nameof(DefaultAsset), StringComparison.OrdinalIgnoreCase);
                return false;
            }
            if (string.Equals(typeName, "prefab", StringComparison.OrdinalIgnoreCase))
                return asset is GameObject;
            if (string.Equals(typeName, "script", StringComparison.OrdinalIgnoreCase))
                return asset is MonoScript;
            for (Type type = asset.GetType(); type != null; type = type.BaseType)
            {
                if (string.Equals(type.Name, typeName, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            return false;
        }

        /// <summary>The path whose .meta holds the GUID; "" when no asset has it.</summary>
        public static string GUIDToAssetPath(string guid)
        {
            lock (s_Lock)
            {
                foreach (string path in s_AssetsByPath.Keys.Concat(ProjectFiles(new[] { "Assets", "Packages" })))
                    if (ReadGuid(path) == guid)
                        return path;
                return "";
            }
        }

        /// <summary>The GUID in the asset's .meta, which is written (the asset imported) if it is missing; "" when there is no such asset (or the path is outside Assets and Packages).</summary>
        public static string AssetPathToGUID(string path)
        {
            lock (s_Lock)
            {
                if (!path.StartsWith("Assets") && !path.StartsWith("Packages")) return "";
                string guid = ReadGuid(path);
                if (guid != null) return guid;
                if (!Exists(path)) return "";
                guid = Guid.NewGuid().ToString("N");
                File.WriteAllText(FullPath(path) + ".meta", $"fileFormatVersion: 2\nguid: {guid}\n");
                return guid;
            }
        }

        static string ReadGuid(string path)
        {
            string meta = FullPath(path) + ".meta";
            if (!File.Exists(meta)) return null;
            foreach (string line in File.ReadLines(meta))
                if (line.StartsWith("guid: "))
                    return line.Substring(6).Trim();
            return null;
        }

        /// <summary>The path of the asset (or sub-asset); "" for an object that is no asset.</summary>
        public static string GetAssetPath(Object assetObject)
        {
            if (assetObject is null) return "";
            lock (s_Lock)
                return s_PathByAsset.TryGetValue(assetObject, out string path) ? path : "";
        }

        public static T LoadAssetAtPath<T>(string assetPath) where T : Object => LoadMainAssetAtPath(assetPath) as T;

        public static Object LoadAssetAtPath(string assetPath, Type type)
        {
            Object asset = LoadMainAssetAtPath(assetPath);
            return type.IsInstanceOfType(asset) ? asset : null;
        }

        /// <summary>A Wavefront model (.obj) as its mesh: the positions as written, each face a fan of triangles; normals and bounds computed.</summary>
        static Mesh ImportModel(string[] lines)
        {
            var vertices = new List<Vector3>();
            var triangles = new List<int>();
            foreach (string line in lines)
            {
                string[] parts = line.Split(' ', StringSplitOptions.RemoveEmptyEntries);
                if (parts.Length < 4) continue;
                if (parts[0] == "v")
                    vertices.Add(new Vector3(Number(parts[1]), Number(parts[2]), Number(parts[3])));
                else if (parts[0] == "f")
                    for (int i = 2; i + 1 < parts.Length; i++)
                        triangles.AddRange(new[] { Index(parts[1]), Index(parts[i]), Index(parts[i + 1]) });
            }
            var mesh = new Mesh { vertices = vertices.ToArray(), triangles = triangles.ToArray() };
            mesh.RecalculateNormals();
            mesh.RecalculateBounds();
            return mesh;

            static float Number(string text) => float.Parse(text, System.Globalization.CultureInfo.InvariantCulture);
            // "v", "v/vt" or "v/vt/vn": the position's number, counted from 1 (or back from the last one when negative).
            int Index(string corner)
            {
                int i = int.Parse(corner.Split('/')[0]);
                return i < 0 ? vertices.Count + i : i - 1;
            }
        }

        /// <summary>The asset at the path: one created or loaded before, else a script, model, ScriptableObject or folder read from disk; null otherwise.</summary>
        public static Object LoadMainAssetAtPath(string assetPath)
        {
            lock (s_Lock)
            {
                if (s_AssetsByPath.TryGetValue(assetPath, out Object asset)) return asset;
                string full = FullPath(assetPath);
                if (assetPath.EndsWith(".cs") && File.Exists(full))
                    asset = new MonoScript(File.ReadAllText(full));
                else if (assetPath.EndsWith(".obj") && File.Exists(full))
                    asset = ImportModel(File.ReadAllLines(full));
                else if (assetPath.EndsWith(".asset") && File.Exists(full))
                    asset = ReadAsset(File.ReadAllLines(full));
                else if (Directory.Exists(full))
                    asset = new DefaultAsset();
                if (asset == null)
                    return null;
                asset.name = Path.GetFileNameWithoutExtension(assetPath);
                Register(asset, assetPath);
                AssetPathToGUID(assetPath);
                return asset;
            }
        }
    }
}
