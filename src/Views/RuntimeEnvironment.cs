/*
 * Decides whether the process looks like a development run rather than an installed one. It checks
 * for an attached debugger, IDE environment variables, a dotnet host process, or a base directory
 * under bin/Debug or bin/Release. IsDevelopmentRun returns true as soon as any one check matches.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;

namespace ShowerManagerv3.Views;

public static class RuntimeEnvironment
{
    public static bool IsDevelopmentRun()
    {
        // Short-circuit order runs the debugger and environment checks before the path checks.
        return IsRunningFromIde()
               || IsRunningFromDotnetRun()
               || IsRunningFromBuildOutput();
    }

    private static bool IsRunningFromIde()
    {
        if (Debugger.IsAttached)
            return true;

        // Common IDE/debugger environment markers
        return !string.IsNullOrWhiteSpace(
                   Environment.GetEnvironmentVariable("IDEA_INITIAL_DIRECTORY")) // JetBrains Rider / IntelliJ run config
               || !string.IsNullOrWhiteSpace(
                   Environment.GetEnvironmentVariable("RIDER_INSTRUMENTATION_RESULTS_PATH"))
               || !string.IsNullOrWhiteSpace(Environment.GetEnvironmentVariable("VisualStudioVersion")); // Visual Studio
    }

    public static bool IsRunningFromDotnetRun()
    {
        // Under dotnet run the host is dotnet or dotnet.exe, so the name without extension is
        // compared case-insensitively. A null ProcessPath gives null and the result is false.
        return string.Equals(
            Path.GetFileNameWithoutExtension(Environment.ProcessPath),
            "dotnet",
            StringComparison.OrdinalIgnoreCase);
    }

    public static bool IsRunningFromBuildOutput()
    {
        var baseDir = AppContext.BaseDirectory;
        // Separators on both sides let only a whole bin folder followed by Debug or Release match:
        // "/app/bin/Release/" matches, but "/app/cabin/Debug/" does not.
        return baseDir.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}Debug{Path.DirectorySeparatorChar}",
                   StringComparison.OrdinalIgnoreCase)
               || baseDir.Contains($"{Path.DirectorySeparatorChar}bin{Path.DirectorySeparatorChar}Release{Path.DirectorySeparatorChar}",
                   StringComparison.OrdinalIgnoreCase);
    }
}
