// Stand-in for UnityEditor.PackageManager.PackageInfo (editor API): the packages of the project on disk: each folder under Packages/ with a package.json is a package named by its "name".
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;

namespace UnityEditor.PackageManager
{
    public sealed class PackageInfo
    {
        public string name { get; private set; }

        /// <summary>"Packages/" and the package name, as asset paths in the package start.</summary>
        public string assetPath => "Packages/" + name;

        /// <summary>The package's folder on disk.</summary>
        public string resolvedPath { get; private set; }

        public static PackageInfo[] GetAllRegisteredPackages()
        {
            var packages = new List<PackageInfo>();
            string root = Path.Combine(Directory.GetCurrentDirectory(), "Packages");
            if (!Directory.Exists(root)) return packages.ToArray();
            foreach (string folder in Directory.GetDirectories(root))
            {
                string manifest = Path.Combine(folder, "package.json");
                if (!File.Exists(manifest)) continue;
                Match match = Regex.Match(File.ReadAllText(manifest), "\"name\"\\s*:\\s*\"([^\"]*)\"");
                if (match.Success)
                    packages.Add(new PackageInfo { name = match.Groups[1].Value, resolvedPath = folder });
            }
            return packages.ToArray();
        }
    }
}
