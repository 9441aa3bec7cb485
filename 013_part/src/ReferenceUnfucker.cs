/*
 * Two editor menu commands repoint script references in serialized Unity assets. Collect runs
 * first: it scans registered packages whose name contains "com.lansarex", pairs each .cs script
 * GUID with its class's full name when that class derives from UnityEngine.Object, and writes the
 * pairs to a type-info file. Apply reads that file and walks the .prefab, .unity and .asset files
 * under those packages and the Assets folder. It rewrites each m_Script line whose GUID is listed,
 * so that it points at the same type inside a loaded lansarex DLL. Replacement lines are cached by
 * old GUID and reused across all files of one run.
 */
using System.IO;
using System.Linq;
using System.Text;
using System.Collections.Generic;

using UnityEditor;
using System;
using System.Runtime.CompilerServices;
using static BounceUnmanaged.MD4;
using UnityEditor.PackageManager;
using System.Reflection;

using Object = UnityEngine.Object;

public static class ReferenceUnfucker
{
    /// <summary>
    /// The dot-prefixed file sits in the Assets folder; Collect overwrites it and Apply reads it,
    /// so Apply fails until Collect has run once.
    /// </summary>
    private static readonly string TYPE_INFO_PATH = Path.Combine(UnityEngine.Application.dataPath, ".bounceTypeInfo");

    [MenuItem("Assets/Script Ids/Collect")]
    private static void CollectAllTheScriptInfoFromBouncePackages()
    {
        string text = "";
        foreach (var package in PackageInfo.GetAllRegisteredPackages())
        {
            if (package.name.Contains("com.lansarex"))
            {
                string[] guids = AssetDatabase.FindAssets("t:script", new string[] { package.assetPath });
                // Pairs each GUID with its asset path and keeps only paths ending in .cs.
                var guidsAndPaths =
                    from x in guids
                    select (guid: x, path: AssetDatabase.GUIDToAssetPath(x)) into x
                    where x.path.EndsWith(".cs")
                    select x;
                foreach (var (guid, path) in guidsAndPaths)
                {
                    var script = AssetDatabase.LoadMainAssetAtPath(path) as MonoScript;
                    if (script != null)
                    {
                        var asset = script.GetClass();
                        if (asset != null)
                        {
                            if (asset.IsSubclassOf(typeof(Object)))
                            {
                                // Each record is one "guid,FullName" line, for example
                                // "0123…,Ns.MyComponent".
                                text += guid + ',' + asset.FullName + '\n';
                            }
                        }
                    }
                }
            }
        }
        File.WriteAllText(TYPE_INFO_PATH, text, Encoding.UTF8);
    }

    [MenuItem("Assets/Script Ids/Apply")]
    private static void FixAllBouncePackageReferences()
    {
        // resolvedPath gives the on-disk package folder that Directory.GetFiles walks below.
        var paths = PackageInfo.GetAllRegisteredPackages().Where(x => x.name.Contains("com.lansarex")).Select(x => x.resolvedPath).ToList();
        paths.Add(UnityEngine.Application.dataPath);
        FixAllBouncePackageReferences(paths.ToArray());
    }

    public static void FixAllBouncePackageReferences(string[] paths)
    {
        // Maps old script GUID to full type name; a repeated GUID keeps the last line's value.
        var table = new Dictionary<string, string>();
        var lines = File.ReadAllLines(TYPE_INFO_PATH);
        foreach (var line in lines)
        {
            var l = line.Split(',');
            var guid = l[0];
            var typedata = l[1];
            table[guid] = typedata;
        }

        // Checks every loaded assembly in order and returns the first that defines the type; both
        // outs are default when none does.
        static bool GetFullNameTypeOfBounceLibrary(string fullTypeName, out Type type, out Assembly assembly)
        {
            var all = AppDomain.CurrentDomain.GetAssemblies();
            foreach (var assem in all)
            {
                type = assem.GetType(fullTypeName, false);
                if (type != null)
                {
                    assembly = assem;
                    return true;
                }
            }
            type = default;
            assembly = default;
            return false;
        };

        static bool TryFixFile(Dictionary<string, string> idToReplacementLine, Dictionary<string, string> idToFullTypeName, string path)
        {
            var lines = File.ReadAllLines(path);
            int cnt = lines.Length;

            const StringComparison nCmp = StringComparison.InvariantCulture;
            bool modified = false;
            for (int i = 0; i < cnt; i++)
            {
                string line = lines[i];
                int mScriptIndex = line.IndexOf("m_Script:", nCmp);
                if (mScriptIndex == -1)
                {
                    continue;
                }

                // The GUID is taken as the 32 characters after "guid: " (6 characters); shorter
                // tails are skipped.
                int guidIdx = line.IndexOf("guid: ", nCmp);
                if (line.Length - (guidIdx + 6) < 32)
                {
                    continue;
                }
                var guid = line.Substring(guidIdx + 6, 32);

                // A cached line from an earlier match is reused, so reflection and the meta file
                // read happen once per old GUID.
                if (idToReplacementLine.TryGetValue(guid, out string replacement))
                {
                    // Everything before "m_Script:" becomes spaces, which keeps the YAML
                    // indentation; "  m_Script: {…}" at index 2 gets two spaces plus the new text.
                    lines[i] = new string(' ', mScriptIndex) + replacement;
                    modified = true;
                }
                else if (idToFullTypeName.TryGetValue(guid, out string fullTypeName)
                      && GetFullNameTypeOfBounceLibrary(fullTypeName, out Type type, out Assembly assem))
                {
                    string pathToMeta = assem.Location + ".meta";
                    if (assem.Location.EndsWith(".dll") && assem.FullName.ToLowerInvariant().Contains("lansarex") && File.Exists(pathToMeta))
                    {
                        var metaFile = File.ReadAllLines(pathToMeta);
                        // The DLL's GUID is read from the second line of its .meta file.
                        var guidLine = metaFile[1];
                        if (guidLine.StartsWith("guid:", nCmp))
                        {
                            var scriptFileID = FileIDUtil.Compute(type);
                            var scriptGUID = guidLine.Substring("guid: ".Length);
                            // Builds the new reference from the computed fileID, the DLL's GUID
                            // and type 3, and caches it under the old GUID.
                            idToReplacementLine[guid] = replacement = $"m_Script: {{fileID: {scriptFileID}, guid: {scriptGUID}, type: 3}}";
                            lines[i] = new string(' ', mScriptIndex) + replacement;
                            modified = true;
                        }
                    }
                }
            }

            // Files are rewritten only when a line changed; the return value feeds the count of
            // fixed files.
            if (modified)
            {
                File.WriteAllLines(path, lines);
                UnityEngine.Debug.Log("FIXED REFERENCES IN: " + path);
            }

            return modified;
        };

        // Counts how many of the given files were modified.
        static int TryFixFiles(Dictionary<string, string> idToReplacementLine, Dictionary<string, string> table, string[] paths)
         => paths.Select(x => TryFixFile(idToReplacementLine, table, x)).Count(x => x);

        Dictionary<string, string> idToReplacementLine = new();
        int fixedReferenceFiles = 0;
        foreach (string path in paths)
        {
            // Each root is searched recursively for prefabs, scenes and generic assets, and all
            // three results add to one total.
            string[] prefabs = Directory.GetFiles(path, "*.prefab", SearchOption.AllDirectories);
            string[] scenes = Directory.GetFiles(path, "*.unity", SearchOption.AllDirectories);
            string[] objects = Directory.GetFiles(path, "*.asset", SearchOption.AllDirectories);
            fixedReferenceFiles += TryFixFiles(idToReplacementLine, table, prefabs);
            fixedReferenceFiles += TryFixFiles(idToReplacementLine, table, scenes);
            fixedReferenceFiles += TryFixFiles(idToReplacementLine, table, objects);
        }

        UnityEngine.Debug.Log($"Fixed references in {fixedReferenceFiles} files");
    }

    private static class FileIDUtil
    {
        public static int Compute(Type t)
        {
            // The hashed text is a fixed four-character prefix followed by namespace and name (a
            // null namespace adds nothing). The UTF-8 bytes go to Hash, and its x component is
            // cast to int as the fileID.
            string typeName = "s\0\0\0" + t.Namespace + t.Name;
            return (int)Hash(Encoding.UTF8.GetBytes(typeName)).x;
        }
    }
}
