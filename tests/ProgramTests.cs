/*
 * Each test gets its own temporary install folder, filled by the constructor and deleted by
 * Dispose. The tests write any configs they need there, start the program as a separate process
 * and check its exit code, its standard output and the results files it leaves in that folder. Run
 * points PARALLEL_MODULE_INSTALL_PATH at the folder, so the program finds its config and modules
 * there. WriteConfig has to run before any Run that passes "-config" with that name.
 */
using System;
using System.Diagnostics;
using System.IO;
using Xunit;

namespace Parallel_Module.Tests
{
    // Each test starts the built Parallel_Module.exe under Mono as a user does, from a fresh
    // install folder holding the exe, the stand-in modules from stubs/ and the configs it writes.
    // The README's test command builds the exe into build/ and gives the tests a display.
    public class ProgramTests : IDisposable
    {
        /// <summary>
        /// Found once for the class. If no ancestor folder holds stubs/, GetDirectoryName
        /// eventually returns null and Path.Combine throws.
        /// </summary>
        static readonly string Root = FindRoot(AppContext.BaseDirectory);
        /// <summary>
        /// The field initializer runs before the constructor body, so the folder exists before the
        /// copies. xUnit makes a new instance for each test, so no two tests share a folder.
        /// </summary>
        readonly string Install = Directory.CreateTempSubdirectory("Parallel_Module").FullName;

        public ProgramTests()
        {
            // Parallel_Module.xml is the config used when no -config is given. The default run
            // expects Parallel_Module_Results.txt.
            foreach (string file in new[] { "Parallel_Module.exe", "Parallel_Module.exe.config", "Parallel_Module.xml" })
            {
                // File.Copy throws if the build/ output is missing, so every test fails in its
                // constructor.
                File.Copy(Path.Combine(Root, "build", file), Path.Combine(Install, file));
            }
            foreach (string file in new[] { "Test_Module.sh", "Graphics_Module.sh" })
            {
                File.Copy(Path.Combine(Root, "stubs", file), Path.Combine(Install, file));
            }
        }

        public void Dispose()
        {
            // Recursive, so configs, links and results files written by the test go too.
            Directory.Delete(Install, true);
        }

        static string FindRoot(string folder)
        {
            // BaseDirectory ends in '/', and GetDirectoryName("/r/bin/net8.0/") would only drop
            // the slash. After trimming, "/r/bin/net8.0" steps up to "/r/bin".
            return Directory.Exists(Path.Combine(folder, "stubs")) ? folder : FindRoot(Path.GetDirectoryName(folder.TrimEnd('/')));
        }

        string Exe
        {
            get { return Path.Combine(Install, "Parallel_Module.exe"); }
        }

        // Writes NAME.xml into the install folder, one module a line: "Name GraphicsModule Parameters".
        void WriteConfig(string name, params string[] modules)
        {
            // Values are pasted in unescaped, so names and parameters must not contain quotes, '<'
            // or '&'.
            string xml = "<Parallel_Module>\n";
            foreach (string module in modules)
            {
                // The limit of three parts keeps spaces inside the parameters. "Test_Module.sh
                // false -m 5" splits into "Test_Module.sh", "false" and "-m 5". Each entry needs
                // at least two words, or part[1] throws.
                string[] part = module.Split(' ', 3);
                xml += "<Module Name=\"" + part[0] + "\" Enable=\"true\" GraphicsModule=\"" + part[1]
                    + "\" Parameters=\"" + (part.Length > 2 ? part[2] : "") + "\" />\n";
            }
            // The file name matches what "-config NAME" looks for.
            File.WriteAllText(Path.Combine(Install, name + ".xml"), xml + "</Parallel_Module>\n");
        }

        string Read(string file)
        {
            return File.ReadAllText(Path.Combine(Install, file));
        }

        // Runs the program; with pressOk, presses Return until it ends, for its message box.
        (int Code, string Output) Run(string args, bool pressOk = false, string folder = null, string program = "mono")
        {
            // Under mono the exe path goes before args. For another program, args must already
            // hold the whole command.
            var start = new ProcessStartInfo(program, program == "mono" ? Exe + " " + args : args)
            {
                WorkingDirectory = folder ?? Install,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            // CONSTANTS takes its install path from this variable, so the program treats the
            // temporary folder as its installation.
            start.Environment["PARALLEL_MODULE_INSTALL_PATH"] = Install;
            start.Environment["MONO_IOMAP"] = "all";
            start.Environment["TERM"] = "xterm";
            using (Process process = Process.Start(start))
            {
                // Standard output is read while the loop waits, so a full pipe cannot stall the
                // program.
                var output = process.StandardOutput.ReadToEndAsync();
                // At most 120 waits of 500 ms, about 60 s. While the program is still running,
                // each round presses Return with xdotool to close a message box, which needs a
                // display.
                for (int i = 0; i < 120 && !process.WaitForExit(500); i++)
                {
                    if (pressOk)
                    {
                        Process.Start("xdotool", "key Return").WaitForExit();
                    }
                }
                if (!process.HasExited)
                {
                    // Kills the whole tree, so modules the program started do not outlive it.
                    // Assert.Fail then throws, so the return below is skipped.
                    process.Kill(true);
                    Assert.Fail("Parallel_Module.exe " + args + " did not end");
                }
                return (process.ExitCode, output.Result);
            }
        }

        /// <summary>
        /// The platform attribute marks the test as not for Windows, where File.SetUnixFileMode is
        /// not supported.
        /// </summary>
        [Fact]
        [System.Runtime.Versioning.UnsupportedOSPlatform("windows")]
        public void DefaultRunPassesAndWritesResultsFile()
        {
            // With no arguments the default config runs.
            var run = Run("");

            Assert.Equal(0, run.Code);
            Assert.Contains("Running Module Test_Module.sh -s 2", run.Output);
            Assert.Contains("Test_Module stand-in module, parameters: -s 2", run.Output);
            Assert.Contains("Module Test_Module.sh Completed - Pass", run.Output);
            Assert.Contains("Module Graphics_Module.sh Completed - Pass", run.Output);
            Assert.Contains("Result - Pass", run.Output);
            string results = Read("Parallel_Module_Results.txt");
            Assert.StartsWith("Parallel_Module Test" + Environment.NewLine + "Module Version: ", results);
            Assert.Contains("Start Time: ", results);
            Assert.Contains("Test Result - PASS", results);
            Assert.Contains("Module Test_Module.sh Completed - Pass", results);
            Assert.Contains("Module Graphics_Module.sh Completed - Pass", results);
            Assert.Contains("Test_Module Results", results);
            Assert.Contains("Graphics_Module Results", results);
            // Allows both line endings. The file must end with an End Time line and a newline.
            Assert.Matches("Parallel_Module\r?\nEnd Time: .+\r?\n$", results);

            // A module that writes more to its error stream than a pipe holds still ends.
            File.WriteAllText(Path.Combine(Install, "Noisy.sh"), "#!/bin/sh\nyes | head -c 200000 >&2\n");
            // Without the execute bit the program could not start the script.
            File.SetUnixFileMode(Path.Combine(Install, "Noisy.sh"), UnixFileMode.UserRead | UnixFileMode.UserExecute);
            WriteConfig("Errors", "Noisy.sh false");
            // 200000 bytes are well beyond a typical 64 KiB pipe. If the error stream were not
            // drained, Run would time out and fail.
            Assert.Equal(0, Run("-config Errors").Code);
        }

        [Fact]
        public void ConfigSwitchRunsNamedXmlAndRefusesBadOnes()
        {
            WriteConfig("Other-1", "Test_Module.sh false");
            // The upper-case switch shows switches ignore case. The hyphen and digit in the name
            // are accepted.
            var run = Run("-CONFIG Other-1");
            Assert.Equal(0, run.Code);
            Assert.Contains("Parsing Other-1.xml", run.Output);
            Assert.Contains("Test Result - PASS", Read("Other-1_Results.txt"));
            Assert.DoesNotContain("Graphics_Module", run.Output);

            // Names with a dot are refused with exit 2 and the usage text. pressOk closes the
            // message box shown on refusal.
            var badName = Run("-config Other.1", pressOk: true);
            Assert.Equal(2, badName.Code);
            Assert.Contains("Possible options are as follows:", badName.Output);

            // 51 characters are refused, so at most 50 are allowed.
            var longName = Run("-config " + new string('a', 51), pressOk: true);
            Assert.Equal(2, longName.Code);
            Assert.Contains("Possible options are as follows:", longName.Output);

            Assert.Equal(2, Run("-config Missing", pressOk: true).Code);

            // A link to a valid config is still refused before any module runs or a results file
            // is written.
            File.CreateSymbolicLink(Path.Combine(Install, "Link.xml"), Path.Combine(Install, "Other-1.xml"));
            var link = Run("-config Link", pressOk: true);
            Assert.Equal(2, link.Code);
            Assert.DoesNotContain("Running Module", link.Output);
            Assert.False(File.Exists(Path.Combine(Install, "Link_Results.txt")));
        }

        [Fact]
        public void ResultNameNamesResultsFileAndModuleResults()
        {
            // The value names the run's results file as given. Each module gets "-resultName" with
            // its own name, minus ".sh", put in front.
            var run = Run("-resultname Run-1.txt");

            Assert.Equal(0, run.Code);
            Assert.Contains("Running Module Test_Module.sh -s 2 -resultName Test_Module_Run-1.txt", run.Output);
            string results = Read("Run-1.txt");
            Assert.Contains("Test Result - PASS", results);
            Assert.Contains("Parameters: -s 2 -resultName Test_Module_Run-1.txt", results);
            Assert.Contains("Parameters: -s 2 -resultName Graphics_Module_Run-1.txt", results);
            Assert.False(File.Exists(Path.Combine(Install, "Parallel_Module_Results.txt")));

            // A name that leaves the folder is refused with exit 2.
            Assert.Equal(2, Run("-resultName ../Run-2", pressOk: true).Code);
        }

        [Fact]
        public void NoGraphicsSkipsGraphicsModule()
        {
            // The graphics module is reported as Disabled and Not Tested, and it never runs.
            var run = Run("-NoGraphics");

            Assert.Equal(0, run.Code);
            Assert.Contains("Module Graphics_Module.sh Disabled", run.Output);
            Assert.Contains("Module Graphics_Module.sh Not Tested", run.Output);
            Assert.DoesNotContain("Running Module Graphics_Module.sh", run.Output);
            Assert.Contains("Module Test_Module.sh Completed - Pass", run.Output);
            Assert.False(File.Exists(Path.Combine(Install, "Graphics_Module_Results.txt")));
        }

        [Fact]
        public void TimeSwitchReplacesModuleTime()
        {
            WriteConfig("Time", "Test_Module.sh false -m 5");
            var run = Run("-config Time -s 1");

            Assert.Equal(0, run.Code);
            // The line must end right after "-s 1", so the "-m 5" from the config was replaced,
            // not kept.
            Assert.Contains("Running Module Test_Module.sh -s 1" + Environment.NewLine, run.Output);
        }

        [Fact]
        public void ColorSwitchColoursStatusOnTerminal()
        {
            WriteConfig("Colour", "Test_Module.sh false", "Graphics_Module.sh false -exit 5");
            // script -qec runs the program in a pseudo-terminal so that -c colours its output. The
            // typescript goes to /dev/null, and -e passes on the exit code.
            var run = Run("-qec \"mono " + Exe + " -config Colour -c\" /dev/null", program: "script");

            Assert.Equal(5, run.Code);
            // ESC[32m is ANSI green for a pass, and ESC[33m yellow for the config mismatch.
            Assert.Contains("\u001b[32mModule Test_Module.sh Completed - Pass", run.Output);
            Assert.Contains("\u001b[33mModule Graphics_Module.sh Completed With Config Missmatch - Pass", run.Output);
        }

        [Fact]
        public void HelpAndMissingSwitchValue()
        {
            // Help exits 0 without a message box, so there is no pressOk.
            var help = Run("-h");
            Assert.Equal(0, help.Code);
            Assert.Contains("Possible options are as follows:", help.Output);

            // A switch with no value is refused with exit 2 and the usage text.
            var missing = Run("-s", pressOk: true);
            Assert.Equal(2, missing.Code);
            Assert.Contains("Possible options are as follows:", missing.Output);
        }

        [Fact]
        public void FailingModuleKillsOthersAndFailsRun()
        {
            WriteConfig("Fail", "Test_Module.sh false -s 60", "Graphics_Module.sh false -exit 1");
            var watch = Stopwatch.StartNew();
            var run = Run("-config Fail");

            // 30 s is well under the 60 given with -s, so the program ended Test_Module early
            // rather than waiting for it.
            Assert.True(watch.Elapsed.TotalSeconds < 30);
            // The killed module comes first in the config, so the summary ends on its code.
            Assert.Equal(2, run.Code);
            Assert.Contains("Module Graphics_Module.sh Completed - Fail", run.Output);
            Assert.Contains("Module Test_Module.sh Completed - Terminated", run.Output);
            Assert.Contains("Result - Fail", run.Output);
            Assert.Contains("Test Result - FAIL", Read("Fail_Results.txt"));
            Assert.Contains("Module Test_Module.sh Completed - Terminated", Read("Fail_Results.txt"));

            // An unknown code stays a fail though a later module passes in its own way.
            WriteConfig("Late", "Test_Module.sh false -s 1 -exit 9", "Graphics_Module.sh false -exit 3");
            // The 3 from the later module does not lift the 1 from the unknown code 9.
            Assert.Equal(1, Run("-config Late").Code);

            // A module that cannot be started fails the run.
            WriteConfig("Unstarted", "Missing_Module.sh false");
            var unstarted = Run("-config Unstarted");
            // A module that cannot start is reported just like an unknown exit code.
            Assert.Equal(1, unstarted.Code);
            Assert.Contains("No valid errorcode returned", unstarted.Output);
        }

        /// <summary>
        /// Maps each module code to the program's code. 3, 4 and 5 pass straight through, 77
        /// becomes 0, and 9, which is not a known code, becomes 1.
        /// </summary>
        [Theory]
        [InlineData(3, 3, "Module Test_Module.sh Completed - Pass", "Test Result - PASS")]
        [InlineData(4, 4, "Completed With Invalid Parameter - Fail", "Test Result - FAIL")]
        [InlineData(5, 5, "Completed With Config Missmatch - Pass", "Test Result - PASS")]
        [InlineData(77, 0, "Module Test_Module.sh Not Tested", "Test Result - PASS")]
        [InlineData(9, 1, "No valid errorcode returned", "Test Result - FAIL")]
        public void ModuleExitCodeReachesSummary(int moduleCode, int exitCode, string status, string result)
        {
            WriteConfig("Code", "Test_Module.sh false -exit " + moduleCode);
            var run = Run("-config Code");

            Assert.Equal(exitCode, run.Code);
            Assert.Contains(status, run.Output);
            Assert.Contains(result, Read("Code_Results.txt"));
        }

        [Fact]
        public void StrongNameCheckRefusesUnsignedAssembly()
        {
            // This calls the program's own code directly. The built exe is unsigned, while the
            // runtime's core library is strong-named.
            Assert.False(ValidateInput.ValidateStrongName(Exe));
            Assert.True(ValidateInput.ValidateStrongName(typeof(object).Assembly.Location));
        }

        [Fact]
        public void StartFromOtherFolderIsRefused()
        {
            // The install path still points at Install, but starting from another folder is
            // refused with exit 2.
            var run = Run("", folder: Path.GetTempPath());

            Assert.Equal(2, run.Code);
            Assert.Contains("Installation folder", run.Output);
        }
    }
}
