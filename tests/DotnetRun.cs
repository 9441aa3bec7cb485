using System;
using System.Diagnostics;
using Xunit;

namespace Tests
{
    /// <summary>The dotnet host run as a process of its own: the start, the editor example, a build.</summary>
    internal static class DotnetRun
    {
        /// <summary>Its output (standard output, then error) once it has ended with 0, killed after two minutes; an
        /// environment variable given no value is not set.</summary>
        internal static string Run(string args, params (string name, string value)[] environment)
        {
            var info = new ProcessStartInfo(Environment.GetEnvironmentVariable("DOTNET_HOST_PATH") ?? "dotnet", args)
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
            };
            foreach (var (name, value) in environment)
                if (value != null) info.Environment[name] = value;
            using var process = Process.Start(info);
            var stderr = process.StandardError.ReadToEndAsync();
            string stdout = process.StandardOutput.ReadToEndAsync().Result;
            if (!process.WaitForExit(120_000)) process.Kill(true);
            Assert.True(process.HasExited && process.ExitCode == 0, stdout + stderr.Result);
            return stdout + stderr.Result;
        }
    }
}
