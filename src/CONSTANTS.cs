using System;

namespace Parallel_Module
{
    public static class CONSTANTS
    {
        // Module exit codes
        public const int ExitCode_Pass = 0;
        // Test failed
        public const int ExitCode_Fail = 1;
        // Test terminated, or the program refused its start
        public const int ExitCode_SysErr = 2;
        // Arch State Test passed
        public const int ExitCode_ArchPass = 3;
        // Invalid parameter error
        public const int ExitCode_InvalidParamError = 4;
        // Passed with config missmatch
        public const int ExitCode_ConfigMissmatch = 5;
        // Module not tested
        public const int ExitCode_Skip = 77;

        // Default ending of a module's own results file: <module>_Results.txt
        public const string ResultsFileName = "Results.txt";

        // Installation folder: the program must be started from it, and the config, the modules
        // and their results files are found there. PARALLEL_MODULE_INSTALL_PATH replaces the
        // Windows folder where it is set.
        public static readonly string INTEL_PROCESSOR_DIAGNOSTIC_TOOL_INSTALL_PATH =
            Environment.GetEnvironmentVariable("PARALLEL_MODULE_INSTALL_PATH") ?? GlobalVars.Par_Mod_Path;
    }
}
