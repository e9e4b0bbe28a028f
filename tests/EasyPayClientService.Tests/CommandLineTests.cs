/*
 * Runs the built program under mono in a fresh temporary directory and checks its exit codes and
 * console output for bad command lines. The assembly attribute turns off test parallelisation, so
 * every test in the assembly runs one at a time.
 */
using System.Diagnostics;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EasyPayClientService.Tests
{
    public class CommandLineTests
    {
        public static string RepoRoot
        {
            get
            {
                var dir = new DirectoryInfo(System.AppDomain.CurrentDomain.BaseDirectory);
                // Walks up from the test binaries to the first folder containing src. If none
                // exists, dir becomes null and the loop throws.
                while (!Directory.Exists(Path.Combine(dir.FullName, "src")))
                {
                    dir = dir.Parent;
                }
                return dir.FullName;
            }
        }

        /// <summary>
        /// Runs the built program as a user would, in workDir, and returns its exit code and console text.
        /// </summary>
        private static int Run(string workDir, string args, out string output)
        {
            var exe = Path.Combine(RepoRoot, "src", "bin", "Debug", "net48", "EasyPayClientService.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + args)
            {
                WorkingDirectory = workDir,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            using (var process = Process.Start(info))
            {
                // The output is read to its end before WaitForExit, so a full pipe buffer cannot
                // stall the child process.
                output = process.StandardOutput.ReadToEnd();
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        [Fact]
        public void CommandLineErrorsExitWithCodeOneAndLogTheirText()
        {
            var workDir = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "epe-cli-" + Path.GetRandomFileName())).FullName;
            string output;

            Assert.Equal(1, Run(workDir, "", out output));
            Assert.Contains("Invalid command line parameters.", output);

            // /p is left out, so the required-option message is expected to mention dbpass.
            Assert.Equal(1, Run(workDir, "/d epe /u user /o ConnectApi", out output));
            Assert.Contains("dbpass", output);

            Assert.Equal(1, Run(workDir, "/d epe /u user /p pass /apiuser a /apipass b /apikey c " +
                "/apiurl http://localhost:1/ /o NoSuchOption /l run.log /g debug.log", out output));
            // Once /l and /g are set, nothing reaches the console, and the unknown /o value is
            // recorded in both files.
            Assert.Equal("", output);
            Assert.Contains("ECS option not found: NoSuchOption", File.ReadAllText(Path.Combine(workDir, "run.log")));
            var debug = File.ReadAllText(Path.Combine(workDir, "debug.log"));
            Assert.Contains("Log File           : run.log", debug);
            Assert.Contains("ECS option not found: NoSuchOption", debug);

            Directory.CreateDirectory(Path.Combine(workDir, "adir"));
            // A directory given as the log path is expected to end the run with exit code 4 and
            // print text containing "Unauthorized".
            Assert.Equal(4, Run(workDir, "/d epe /u user /p pass /o ConnectApi /l adir", out output));
            Assert.Contains("Unauthorized", output);
        }
    }
}
