/*
 * Starts dotnet with the program's dll from the test output folder and the given arguments, then
 * returns the exit code with stdout followed by stderr.
 */
using System;
using System.Diagnostics;
using System.IO;

namespace Nornevik.Tests.Programs
{
    /// <summary>
    /// Runs one of the project's own programs (its built dll beside the tests) as the system would.
    /// </summary>
    public static class ProgramRunner
    {
        public static (int ExitCode, string Output) Run(string program, string workingDirectory, params string[] args)
        {
            // A null working directory falls back to the test output folder.
            var startInfo = new ProcessStartInfo("dotnet")
            {
                RedirectStandardOutput = true,
                RedirectStandardError = true,
                UseShellExecute = false,
                WorkingDirectory = workingDirectory ?? AppContext.BaseDirectory
            };
            // ArgumentList passes each argument as one item, so none needs quoting.
            startInfo.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, program + ".dll"));

            foreach (string arg in args)
            {
                startInfo.ArgumentList.Add(arg);
            }

            using (Process process = Process.Start(startInfo))
            {
                // Stderr is drained asynchronously while stdout is read, so a full stderr pipe
                // cannot stall the child.
                var error = process.StandardError.ReadToEndAsync();
                string output = process.StandardOutput.ReadToEnd();

                if (!process.WaitForExit(60000))
                {
                    // On timeout the whole process tree is killed before the exception.
                    process.Kill(true);
                    throw new TimeoutException(program + " did not exit");
                }

                return (process.ExitCode, output + error.Result);
            }
        }
    }
}
