using System;
using System.Collections.Concurrent;
using System.IO;
using System.Reflection;
using System.Runtime.ExceptionServices;
using System.Runtime.Loader;
using System.Threading;

namespace Tests.Start
{
    /// <summary>
    /// A game run as the start runs it, in this test process but in a world of its own. The engine stand-in is one
    /// world per process (scene objects, player loop, time, the plug-ins' sessions), so a world loads its own copies of
    /// the engine, the parts, the start and these tests, from the start's build folder (the program's folder, whose
    /// data files the game reads), and runs on a thread of its own. A test hands it a scenario: a static method of a
    /// tests class, run in the world by name (see <see cref="Game"/> for what a scenario does there).
    /// </summary>
    public sealed class GameWorld : IDisposable
    {
        /// <summary>The start's build folder beside the tests' (tests/bin/C/F/ and Start/bin/C/F/).</summary>
        public static readonly string StartFolder;

        static readonly string TestsFolder = AppContext.BaseDirectory;

        static GameWorld()
        {
            var output = new DirectoryInfo(AppContext.BaseDirectory.TrimEnd(Path.DirectorySeparatorChar));
            StartFolder = Path.Combine(output.Parent.Parent.Parent.Parent.FullName, "Start", "bin", output.Parent.Name, output.Name);
        }

        sealed class Context : AssemblyLoadContext
        {
            public Context() : base("game") { }

            protected override Assembly Load(AssemblyName name)
            {
                foreach (string folder in new[] { StartFolder, TestsFolder })
                {
                    string path = Path.Combine(folder, name.Name + ".dll");
                    if (File.Exists(path)) return LoadFromAssemblyPath(path);
                }
                return null; // the framework's, shared
            }
        }

        readonly Context _context = new Context();
        readonly BlockingCollection<Action> _work = new BlockingCollection<Action>();
        readonly Thread _thread;

        public GameWorld()
        {
            _thread = new Thread(() =>
            {
                foreach (Action work in _work.GetConsumingEnumerable()) work();
            }) { IsBackground = true, Name = "game world" };
            _thread.Start();
        }

        /// <summary>The address of a loopback port free now, for a server stand-in of the test's own.</summary>
        public static string FreeServer()
        {
            var listener = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
            listener.Start();
            string server = "http://127.0.0.1:" + ((System.Net.IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return server;
        }

        /// <summary>Runs the scenario (a static method without arguments of that class) in the world, on its thread,
        /// and throws what it threw.</summary>
        public void Run(Type type, string scenario)
        {
            Exception thrown = null;
            using var done = new ManualResetEventSlim();
            _work.Add(() =>
            {
                // The program's folder is the world's: the game finds its data beside the program.
                object testsFolder = AppContext.GetData("APP_CONTEXT_BASE_DIRECTORY");
                AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", StartFolder + Path.DirectorySeparatorChar);
                try
                {
                    Assembly tests = _context.LoadFromAssemblyName(type.Assembly.GetName());
                    tests.GetType(type.FullName, true).GetMethod(scenario, BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)
                        .Invoke(null, null);
                }
                catch (TargetInvocationException e)
                {
                    thrown = e.InnerException;
                }
                catch (Exception e)
                {
                    thrown = e;
                }
                finally
                {
                    AppContext.SetData("APP_CONTEXT_BASE_DIRECTORY", testsFolder);
                    done.Set();
                }
            });
            done.Wait();
            if (thrown != null) ExceptionDispatchInfo.Capture(thrown).Throw();
        }

        /// <summary>The world's thread ends; what the game left running (its server, sockets) ends with the process.</summary>
        public void Dispose() => _work.CompleteAdding();
    }
}
