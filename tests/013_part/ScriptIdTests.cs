/*
 * Runs the "Collect" and "Apply" script id menu items on a project built from written files.
 * Collect writes Assets/.bounceTypeInfo, one "guid,type name" line for each qualifying script in
 * the listed packages. Apply reads that table and rewrites every m_Script reference whose guid it
 * lists, so the reference points at the type in a compiled library. The new reference carries the
 * library's guid and a fileID computed from the type name, while guids the table cannot resolve
 * are left as they were. The library is built once, the first time its Widget field is read.
 */
using System;
using System.IO;
using System.Reflection;
using System.Reflection.Emit;
using Tests.EditorParts;
using UnityEditor;
using Xunit;

namespace Tests.ScriptIds
{
    /// <summary>
    /// The collect and apply menu items over a project's packages and assets. ReferenceUnfucker keeps the
    /// path of its table from the first project it runs in, so these tests all use the same project folder.
    /// </summary>
    [Collection("Editor")]
    public class ScriptIdTests : IDisposable
    {
        /// <summary>
        /// The folder stays the same for the whole process, so every test here runs in the same
        /// project folder.
        /// </summary>
        private static readonly string ProjectPath = Path.Combine(Path.GetTempPath(), "editor-test-script-ids-" + Environment.ProcessId);
        private readonly EditorScope _editor = new EditorScope(ProjectPath);

        public void Dispose() => _editor.Dispose();

        [Fact]
        public void CollectListsTheEngineObjectScriptsOfTheLansarexPackagesByGuid()
        {
            // Of these scripts only BounceBoxCollider ends up in the table, as the final assertion
            // shows. The static class, the file named NotCompiled and the class in the other
            // package are all left out.
            _editor.Write("Packages/com.lansarex.physics/package.json", "{ \"name\": \"com.lansarex.physics\" }");
            _editor.Write("Packages/com.lansarex.physics/Runtime/BounceBoxCollider.cs", "public class BounceBoxCollider {}");
            _editor.Write("Packages/com.lansarex.physics/Runtime/MD4.cs", "namespace BounceUnmanaged { public static class MD4 {} }");
            _editor.Write("Packages/com.lansarex.physics/Runtime/NotCompiled.cs", "public class NotCompiled {}");
            _editor.Write("Packages/com.other.tools/package.json", "{ \"name\": \"com.other.tools\" }");
            _editor.Write("Packages/com.other.tools/BounceSphereCollider.cs", "public class BounceSphereCollider {}");

            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Script Ids/Collect"));

            string guid = AssetDatabase.AssetPathToGUID("Packages/com.lansarex.physics/Runtime/BounceBoxCollider.cs");
            // A script's guid is 32 hex characters, and the table line must be that guid, a comma,
            // the type name and a newline.
            Assert.Equal(32, guid.Length);
            Assert.Equal(guid + ",BounceBoxCollider\n", File.ReadAllText(_editor.Full("Assets/.bounceTypeInfo")));
        }

        [Fact]
        public void ApplyRepointsScriptReferencesAtTheTypesInTheLansarexLibrary()
        {
            // oldGuid is listed against the library's Widget type, and unknownGuid against a type
            // that does not exist.
            const string oldGuid = "11111111111111111111111111111111";
            const string unknownGuid = "22222222222222222222222222222222";
            // Reading Widget runs Build, so the library and its .meta file exist on disk before
            // Apply runs.
            Assert.Equal("Lansarex.Things.Widget", LansarexLibrary.Widget.FullName);
            _editor.Write("Assets/.bounceTypeInfo", oldGuid + ",Lansarex.Things.Widget\n" + unknownGuid + ",Nowhere.Missing\n");
            _editor.Write("Assets/Widgets/Main.asset", "MonoBehaviour:\n  m_Script: {fileID: 11500000, guid: " + oldGuid + ", type: 3}\n  m_Name: Main\n");
            // The prefab's deeper indentation must come through the rewrite unchanged.
            _editor.Write("Assets/Widgets/Deep/Holder.prefab", "MonoBehaviour:\n      m_Script: {fileID: 11500000, guid: " + oldGuid + ", type: 3}\n");
            _editor.Write("Assets/Widgets/Other.unity", "MonoBehaviour:\n  m_Script: {fileID: 11500000, guid: " + unknownGuid + ", type: 3}\n");

            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Script Ids/Apply"));

            // fileID: the first word of MD4("s\0\0\0" + namespace + name), as the editor gives classes in a library.
            string replaced = "m_Script: {fileID: 321426227, guid: " + LansarexLibrary.Guid + ", type: 3}";
            // Line endings are normalised before comparing, so the check holds whichever endings
            // the rewrite writes.
            Assert.Equal("MonoBehaviour:\n  " + replaced + "\n  m_Name: Main\n", File.ReadAllText(_editor.Full("Assets/Widgets/Main.asset")).Replace("\r\n", "\n"));
            Assert.Equal("MonoBehaviour:\n      " + replaced + "\n", File.ReadAllText(_editor.Full("Assets/Widgets/Deep/Holder.prefab")).Replace("\r\n", "\n"));
            // A guid whose type cannot be found is kept as it was.
            Assert.Contains("guid: " + unknownGuid, File.ReadAllText(_editor.Full("Assets/Widgets/Other.unity")));
        }

        [Fact]
        public void ApplyWithoutACollectedTableChangesNothing()
        {
            string text = "MonoBehaviour:\n  m_Script: {fileID: 11500000, guid: 11111111111111111111111111111111, type: 3}\n";
            _editor.Write("Assets/Widgets/Main.asset", text);

            // Reading the missing table throws; the editor logs it.
            Assert.True(EditorApplication.ExecuteMenuItem("Assets/Script Ids/Apply"));

            // The file must match byte for byte, so a failed table read must leave every asset
            // untouched.
            Assert.Equal(text, File.ReadAllText(_editor.Full("Assets/Widgets/Main.asset")));
        }

        /// <summary>
        /// A compiled library named Lansarex.Things holding the engine object Lansarex.Things.Widget, with the
        /// .meta file the editor keeps beside it; made once per test run.
        /// </summary>
        private static class LansarexLibrary
        {
            /// <summary>
            /// This guid is written into the library's .meta file, and it is the guid Apply puts
            /// into the rewritten references.
            /// </summary>
            public const string Guid = "0123456789abcdef0123456789abcdef";
            /// <summary>
            /// A static readonly initializer runs once per process, so every test sees the same
            /// built library.
            /// </summary>
            public static readonly Type Widget = Build();

            private static Type Build()
            {
                string folder = Path.Combine(Path.GetTempPath(), "lansarex-library-" + Environment.ProcessId);
                Directory.CreateDirectory(folder);
                string path = Path.Combine(folder, "Lansarex.Things.dll");
                // PersistedAssemblyBuilder can save the built assembly to disk; it is given the
                // core library that holds object.
                var builder = new PersistedAssemblyBuilder(new AssemblyName("Lansarex.Things"), typeof(object).Assembly);
                ModuleBuilder module = builder.DefineDynamicModule("Lansarex.Things");
                // Deriving from ScriptableObject makes Widget an engine object type, the kind of
                // type these references name.
                TypeBuilder type = module.DefineType("Lansarex.Things.Widget", TypeAttributes.Public | TypeAttributes.Class, typeof(UnityEngine.ScriptableObject));
                type.DefineDefaultConstructor(MethodAttributes.Public);
                type.CreateType();
                builder.Save(path);
                // The .meta file beside the DLL is where the editor reads the library's guid.
                File.WriteAllText(path + ".meta", "fileFormatVersion: 2\nguid: " + Guid + "\n");
                // The type is taken from the assembly loaded from disk, and passing true makes
                // GetType throw rather than return null.
                return Assembly.LoadFrom(path).GetType("Lansarex.Things.Widget", true);
            }
        }
    }
}
