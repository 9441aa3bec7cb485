using System;
using System.IO;
using Tests.EditorExample;
using Xunit;

namespace Tests.EditorParts
{
    /// <summary>The script ids menu items run in the editor example on a project holding a package's script and its compiled library.</summary>
    public class ScriptIdsApplyTests
    {
        const string Script = "using UnityEngine;\n\nnamespace Lansarex.Props\n{\n    public class Lantern : MonoBehaviour\n    {\n    }\n}\n";

        [Fact]
        public void ApplyRepointsAPrefabsScriptAtTheTypeInThePluginLibrary()
        {
            string root = Path.Combine(Path.GetTempPath(), "script-ids-" + Guid.NewGuid().ToString("N"));
            string project = Path.Combine(root, "Project");
            try
            {
                // The package's script, and a prefab whose component is that script.
                string package = Path.Combine(project, "Packages", "com.lansarex.props");
                Directory.CreateDirectory(Path.Combine(package, "Runtime"));
                File.WriteAllText(Path.Combine(package, "package.json"), "{ \"name\": \"com.lansarex.props\", \"version\": \"1.0.0\" }\n");
                File.WriteAllText(Path.Combine(package, "Runtime", "Lantern.cs"), Script);
                File.WriteAllText(Path.Combine(package, "Runtime", "Lantern.cs.meta"), "fileFormatVersion: 2\nguid: 0123456789abcdef0123456789abcdef\n");
                Directory.CreateDirectory(Path.Combine(project, "Assets", "Plugins"));
                string prefab = Path.Combine(project, "Assets", "Lantern.prefab");
                File.WriteAllText(prefab, "%YAML 1.1\n--- !u!114 &1\nMonoBehaviour:\n  m_GameObject: {fileID: 2}\n  m_Script: {fileID: 11500000, guid: 0123456789abcdef0123456789abcdef, type: 3}\n");

                // The same script built into a class library with dotnet build, put in as a plug-in with its .meta.
                string library = Path.Combine(root, "Library");
                Directory.CreateDirectory(library);
                File.WriteAllText(Path.Combine(library, "Lantern.cs"), Script);
                File.WriteAllText(Path.Combine(library, "Lansarex.Props.csproj"),
                    "<Project Sdk=\"Microsoft.NET.Sdk\">\n  <PropertyGroup>\n    <TargetFramework>net10.0</TargetFramework>\n  </PropertyGroup>\n  <ItemGroup>\n"
                    + $"    <Reference Include=\"UnityEngine\" HintPath=\"{typeof(UnityEngine.MonoBehaviour).Assembly.Location}\" Private=\"false\" />\n"
                    + "  </ItemGroup>\n</Project>\n");
                DotnetRun.Run($"build \"{library}\" -o \"{Path.Combine(library, "out")}\" -nologo -nodeReuse:false -p:UseSharedCompilation=false");
                File.Copy(Path.Combine(library, "out", "Lansarex.Props.dll"), Path.Combine(project, "Assets", "Plugins", "Lansarex.Props.dll"));
                File.WriteAllText(Path.Combine(project, "Assets", "Plugins", "Lansarex.Props.dll.meta"), "fileFormatVersion: 2\nguid: fedcba9876543210fedcba9876543210\n");

                string log = EditorExampleStepTests.Run("--menu \"Assets/Script Ids/Collect\" --menu \"Assets/Script Ids/Apply\"", project);

                Assert.Contains("Fixed references in 1 files", log);
                // The fileID of a class in a library: MD4 of "s\0\0\0Lansarex.PropsLantern", its first word.
                Assert.Contains("  m_Script: {fileID: 803423696, guid: fedcba9876543210fedcba9876543210, type: 3}", File.ReadAllText(prefab));
            }
            finally
            {
                Directory.Delete(root, true);
            }
        }
    }
}
