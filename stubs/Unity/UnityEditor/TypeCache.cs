// Stand-in for UnityEditor.TypeCache (editor API): finds types and methods by attribute in the project's assemblies (the engine and every assembly that uses it; those beside the program are loaded as the editor loads them).
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Reflection.Metadata;
using System.Reflection.PortableExecutable;

namespace UnityEditor
{
    public static class TypeCache
    {
        static List<Type> s_Types;
        static int s_AssemblyCount;
        static bool s_Loaded;

        public static IReadOnlyList<Type> GetTypesWithAttribute<T>() where T : Attribute
            => AllTypes().FindAll(t => t.IsDefined(typeof(T), false));

        public static IReadOnlyList<Type> GetTypesDerivedFrom<T>()
            => AllTypes().FindAll(t => t != typeof(T) && typeof(T).IsAssignableFrom(t));

        public static IReadOnlyList<MethodInfo> GetMethodsWithAttribute<T>() where T : Attribute
        {
            var found = new List<MethodInfo>();
            foreach (Type type in AllTypes())
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                    if (method.IsDefined(typeof(T), false))
                        found.Add(method);
            return found;
        }

        internal static List<Type> AllTypes()
        {
            lock (s_Lock)
                return AllTypesLocked();
        }

        static readonly object s_Lock = new object();

        static List<Type> AllTypesLocked()
        {
            if (!s_Loaded)
            {
                s_Loaded = true;
                LoadProjectAssemblies();
            }
            Assembly[] assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (s_Types != null && s_AssemblyCount == assemblies.Length) return s_Types;
            s_AssemblyCount = assemblies.Length;
            var types = new List<Type>();
            foreach (Assembly assembly in assemblies)
            {
                // The project's assemblies: the engine and those that use it.
                if (assembly.IsDynamic) continue;
                // Only the engine and assemblies that reference it are searched, so types in other
                // loaded assemblies are never found here, whereas Unity's TypeCache covers all
                // assemblies of the editor domain.
                if (assembly.GetName().Name != "UnityEngine" && !Array.Exists(assembly.GetReferencedAssemblies(), r => r.Name == "UnityEngine")) continue;
                try
                {
                    types.AddRange(assembly.GetTypes());
                }
                catch (ReflectionTypeLoadException e)
                {
                    foreach (Type t in e.Types)
                        if (t != null) types.Add(t);
                }
            }
            return s_Types = types;
        }

        /// <summary>The editor loads every assembly of the project at start.</summary>
        static void LoadProjectAssemblies()
        {
            foreach (string dll in Directory.GetFiles(AppContext.BaseDirectory, "*.dll"))
            {
                if (!UsesEngine(dll)) continue;
                try
                {
                    Assembly.Load(AssemblyName.GetAssemblyName(dll));
                }
                catch (Exception e) when (e is IOException || e is BadImageFormatException)
                {
                }
            }
        }

        static bool UsesEngine(string dll)
        {
            try
            {
                using var stream = File.OpenRead(dll);
                using var pe = new PEReader(stream);
                if (!pe.HasMetadata) return false;
                MetadataReader md = pe.GetMetadataReader();
                foreach (AssemblyReferenceHandle handle in md.AssemblyReferences)
                    if (md.GetString(md.GetAssemblyReference(handle).Name) == "UnityEngine")
                        return true;
            }
            catch (BadImageFormatException)
            {
            }
            return false;
        }
    }
}
