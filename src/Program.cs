/*
 * Starts a Windows Forms program that runs the test modules listed in an XML config file. Main
 * first checks that the working directory lies under the install path constant. It then parses
 * command-line switches into the shared GlobalVars state, resolves and checks the config file, and
 * stores each Module node's Parameters string in GlobalVars.ModuleParam before it opens Form1. A
 * -s, -m or -hrs switch on the command line replaces the matching time switch inside each module's
 * parameter string. Each failed check sets GlobalVars.ExitCode to the system error code and ends
 * the process through Environment.Exit, so every later step can assume the earlier checks passed.
 */
using System;
using System.IO;
using System.Reflection;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;

namespace Parallel_Module
{
    /// <summary>
    /// Holds the entry point, the usage text and a helper that tests whether a file can be opened
    /// exclusively.
    /// </summary>
    static class Program
    {
        /// <summary>
        /// The main entry point for the application.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Module parameter strings stay untouched unless a -s, -m or -hrs switch later changes
            // this to "Yes".
            GlobalVars.Set_Time = "No";
            // The default config name is the executable's file name without its extension, so
            // Parallel_Module.exe reads Parallel_Module.xml unless -config overrides it.
            GlobalVars.Par_Mod_Name = Path.GetFileNameWithoutExtension(Assembly.GetEntryAssembly().Location);
            GlobalVars.Par_Mod_Version = Assembly.GetEntryAssembly().GetName().Version.ToString();

            try
            {
                string ProcessDirectory;
                ProcessDirectory = Directory.GetCurrentDirectory();
                
                // This is a case-sensitive prefix test on the working directory, not on the
                // executable's location, so a path that differs only in letter case fails.
                if (ProcessDirectory.StartsWith(CONSTANTS.INTEL_PROCESSOR_DIAGNOSTIC_TOOL_INSTALL_PATH) != true)
                {
                    GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                    Console.WriteLine("Executable must be invoked from IPDT Installation folder..!!..");
                    Environment.Exit(GlobalVars.ExitCode);
                }
            }
            catch (Exception)
            {
                // Any failure while reading the current directory is handled the same way as being
                // outside the install folder.
                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                Console.WriteLine("Exception occurred checking directory. Exiting..!!..");
                Environment.Exit(GlobalVars.ExitCode);
            }

            /*****################ Parse The Parallel Test Config File ################*****/
            try
            {
                if (args != null)
                {
                    // Switches are matched in a single pass. The value after a switch is not
                    // skipped, so the next iteration also tests it as a switch. When a switch is
                    // repeated, the later value overwrites the earlier one.
                    for (int i = 0; i < args.Length; i++)
                    {
                        // Only -config, -resultName and -nographics are matched case-insensitively
                        // through ToUpper; -h, -c, -s, -m and -hrs must be typed exactly.
                        if (args[i].ToUpper() == "-CONFIG")
                        {
                            // When -config is the last argument, args[i + 1] throws
                            // IndexOutOfRangeException, and the catch below turns that into the
                            // usage error.
                            string strConfig = args[i + 1];
                            // A name of exactly 50 characters passes; 51 or more ends the process.
                            if (strConfig.Length > 50)
                            {
                                MessageBox.Show("Config File Name " + "'" + strConfig + "'" + '\n' + "Length exceeds 50 characters..!!..");
                                ShowHelp();
                                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                                Environment.Exit(GlobalVars.ExitCode);
                            }
                            // The pattern allows only letters, digits, hyphen and underscore, so
                            // the name cannot carry a path separator or a dot into the
                            // Path.Combine below. An empty string also matches.
                            if (Regex.IsMatch(strConfig, @"^[-a-zA-Z0-9_]*$") == false)
                            {
                                MessageBox.Show("Config File Name " + "'" + strConfig + "'" + '\n' + "contains invalid special characters..!!..");
                                ShowHelp();
                                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                                Environment.Exit(GlobalVars.ExitCode);
                            }
                            else
                            {
                                // The chosen name selects the config file and also becomes the
                                // prefix of the default results file name.
                                GlobalVars.Par_Mod_Name = strConfig;
                                GlobalVars.ConfigFile = "Yes";
                            }
                        }
                        if (args[i] == "-h")
                        {
                            ShowHelp();
                            // Help exits with code 0, not the error code.
                            Environment.Exit(0);
                        }
                        if (args[i] == "-c")
                        {
                            GlobalVars.SetColor = true;
                        }
                        if (args[i] == "-s")
                        {
                            GlobalVars.Set_Time = "Yes";
                            // Param_Time keeps the switch together with its value, for example "-s
                            // 20", so it can be appended as is to module parameter strings. Only
                            // the last of -s, -m and -hrs given is kept.
                            GlobalVars.Param_Time = args[i] + " " + args[i+1];
                        }
                        if (args[i] == "-m")
                        {
                            GlobalVars.Set_Time = "Yes";
                            GlobalVars.Param_Time = args[i] + " " + args[i + 1];
                        }
                        if (args[i] == "-hrs")
                        {
                            GlobalVars.Set_Time = "Yes";
                            GlobalVars.Param_Time = args[i] + " " + args[i + 1];
                        }
                        if (args[i].ToUpper() == "-RESULTNAME")
                        {
                            string strFileName = args[i + 1];
                            // Every ".txt" is removed before the checks, so both "Run1.txt" and
                            // "Run1" end up as "Run1.txt", and the dot never fails the pattern.
                            strFileName = strFileName.Replace(@".txt", @"");
                            if (strFileName.Length > 50)
                            {
                                MessageBox.Show("-resultName File Name " + "'" + strFileName + "'" + '\n' + "Length exceeds 50 characters..!!..");
                                ShowHelp();
                                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                                Environment.Exit(GlobalVars.ExitCode);
                            }
                            if (Regex.IsMatch(strFileName, @"^[-a-zA-Z0-9_]*$") == false)
                            {
                                MessageBox.Show("-resultName File Name " + "'" + strFileName + "'" + '\n' + "contains invalid special characters..!!..");
                                ShowHelp();
                                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                                Environment.Exit(GlobalVars.ExitCode);
                            }
                            else
                            {
                                GlobalVars.User_ResultsName = strFileName + ".txt";
                                // ResultsFile is set here at once, and it is set again from
                                // User_ResultsName after parsing finishes.
                                Set_ResultsFile();
                            }
                        }
                        if (args[i].ToUpper() == "-NOGRAPHICS")
                        {
                            GlobalVars.RunGraphics = "false";
                        }
                    }
                }
            }
            catch (IndexOutOfRangeException)
            {
                // Only IndexOutOfRangeException is caught, which comes from a missing value after
                // -config, -resultName, -s, -m or -hrs.
                MessageBox.Show("Invalid command line arguments for Parallel_Module..!!..");
                ShowHelp();
                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                Environment.Exit(GlobalVars.ExitCode);
            }

            /*****################ ParallelCore Module Name & Location ################*****/
            if (GlobalVars.User_ResultsName == null)
            {
                // Without -resultName, the results name comes from the config name; for example,
                // "-config Parallel_Math" gives "Parallel_Math_Results.txt".
                GlobalVars.ResultsFile = GlobalVars.Par_Mod_Name + "_Results.txt";
            }
            else
            {
                GlobalVars.ResultsFile = GlobalVars.User_ResultsName;
            }

            // ModuleCount is the write index into ModuleParam while the modules load, and it ends
            // as the number of Module nodes.
            GlobalVars.ModuleCount = 0;
            // GetFullPath resolves any "." or ".." segments before the prefix check below. ".xml"
            // is appended afterwards, which is why the name is given without an extension.
            string sConfigFileFullPath = Path.GetFullPath(Path.Combine(CONSTANTS.INTEL_PROCESSOR_DIAGNOSTIC_TOOL_INSTALL_PATH, GlobalVars.Par_Mod_Name)) + @".xml";

            try
            {
                // The thrown message is never shown; the catch shows its own "does not exist" text
                // and exits.
                if (File.Exists(sConfigFileFullPath) != true)
                {
                    throw new Exception("File " + sConfigFileFullPath + " Attributes could not be read..!!..");
                }
            }
            catch(Exception)
            {
                MessageBox.Show("File " + sConfigFileFullPath + " does not exist..!!..");
                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                Environment.Exit(GlobalVars.ExitCode);
            }

            // This check runs on the normalized path, so the resolved location must still begin
            // with the install path.
            if (sConfigFileFullPath.StartsWith(CONSTANTS.INTEL_PROCESSOR_DIAGNOSTIC_TOOL_INSTALL_PATH) != true)
            {
                MessageBox.Show("Config File " + sConfigFileFullPath + " not in Application Folder..!!..");
                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                Environment.Exit(GlobalVars.ExitCode);
            }

            // A config file that is a reparse point is rejected. A missing file would also make
            // ValidateSymLink return false, but the existence check above has already handled that
            // case.
            if (ValidateInput.ValidateSymLink(sConfigFileFullPath))
            {
                MessageBox.Show("File " + sConfigFileFullPath + " SymLink detected..!!..");
                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                Environment.Exit(GlobalVars.ExitCode);
            }

            // With XmlResolver set to null, the loader does not fetch external DTDs or entities
            // that the file refers to.
            XmlDocument xmlSettings = new XmlDocument { XmlResolver = null };
            xmlSettings.Load(sConfigFileFullPath);

            // Each Module element directly under the Parallel_Module root fills one ModuleParam
            // slot, in document order; Module elements anywhere else are ignored.
            foreach (XmlNode node in xmlSettings.SelectNodes(@"/Parallel_Module/Module"))
            {
                GlobalVars.ModuleParam[GlobalVars.ModuleCount] = node.Attributes["Parameters"].InnerText;

                if (GlobalVars.Set_Time == "Yes")//Modify the module parameter string, if -s, -m, -hrs, are set in Parallel_Module args
                {
                    // Contains needs a trailing space, so this matches only when the switch is
                    // followed by more text. Example with "-m 2" given: "-t 3 -s 10" splits to
                    // ["-t","3","-s","10"], blanking gives ["-t","3","",""], and rejoining,
                    // appending and trimming gives "-t 3   -m 2".
                    if(GlobalVars.ModuleParam[GlobalVars.ModuleCount].Contains("-s "))
                    {
                        int param_count = 0;
                        string[] ModParam = GlobalVars.ModuleParam[GlobalVars.ModuleCount].Split(' ');

                        param_count = ModParam.Length;
                        for (int k = 0; k < param_count; k++)
                        {
                            if(ModParam[k] == "-s")
                            {
                                // The switch and its value are blanked rather than removed, so the
                                // array keeps its length for the rejoin loop.
                                ModParam[k] = "";
                                ModParam[k+1] = "";
                            }
                        }

                        param_count = ModParam.Length;
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = "";
                        for (int k = 0; k < param_count; k++)
                        {
                            // Blanked entries become runs of spaces inside the string; the Trim
                            // below removes spaces only at the ends.
                            GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount] + " " + ModParam[k];
                        }
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount] + " " + GlobalVars.Param_Time;
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount].Trim();

                    }

                    // This test runs on the already rewritten string, so a -m appended by the
                    // block above is found here, removed and appended again; the string still ends
                    // with a single copy of Param_Time.
                    if (GlobalVars.ModuleParam[GlobalVars.ModuleCount].Contains("-m "))
                    {
                        int param_count = 0;
                        string[] ModParam = GlobalVars.ModuleParam[GlobalVars.ModuleCount].Split(' ');

                        param_count = ModParam.Length;
                        for (int k = 0; k < param_count; k++)
                        {
                            if (ModParam[k] == "-m")
                            {
                                ModParam[k] = "";
                                ModParam[k + 1] = "";
                            }
                        }

                        param_count = ModParam.Length;
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = "";
                        for (int k = 0; k < param_count; k++)
                        {
                            GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount] + " " + ModParam[k];
                        }
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount] + " " + GlobalVars.Param_Time;
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount].Trim();

                    }

                    // A module string containing none of the three switches gets no time switch
                    // added at all.
                    if (GlobalVars.ModuleParam[GlobalVars.ModuleCount].Contains("-hrs "))
                    {
                        int param_count = 0;
                        string[] ModParam = GlobalVars.ModuleParam[GlobalVars.ModuleCount].Split(' ');

                        param_count = ModParam.Length;
                        for (int k = 0; k < param_count; k++)
                        {
                            if (ModParam[k] == "-hrs")
                            {
                                ModParam[k] = "";
                                ModParam[k + 1] = "";
                            }
                        }

                        param_count = ModParam.Length;
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = "";
                        for (int k = 0; k < param_count; k++)
                        {
                            GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount] + " " + ModParam[k];
                        }
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount] + " " + GlobalVars.Param_Time;
                        GlobalVars.ModuleParam[GlobalVars.ModuleCount] = GlobalVars.ModuleParam[GlobalVars.ModuleCount].Trim();

                    }
                }
                // The count rises for every Module node, whether or not its string was rewritten.
                GlobalVars.ModuleCount = GlobalVars.ModuleCount + 1;
            }

            Application.EnableVisualStyles();
            // This call must come before the first window is created, so it stays ahead of
            // Application.Run.
            Application.SetCompatibleTextRenderingDefault(false);

            try
            {
                // Runs the message loop on this STA thread until Form1 closes. Only a
                // TimeoutException is caught here; any other exception passes out of Main.
                Application.Run(new Form1());
            }
            catch (TimeoutException e2)
            {
                Console.WriteLine("The application terminated with an error." + e2);
            }
        }

        /// <summary>
        /// Writes the usage text to the console. Main calls it before exiting on a bad argument,
        /// after the message box has been closed.
        /// </summary>
        static void ShowHelp()
        {
            Console.WriteLine("Module Version: " + GlobalVars.Par_Mod_Version);
            Console.WriteLine("");
            Console.WriteLine("Possible options are as follows:");
            Console.WriteLine("-h = Help or Usage (this message)");
            Console.WriteLine("");
            Console.WriteLine(" -config = This option allows you to select a configuration xml file to execute, ");
            Console.WriteLine("           if this switch is not used the default Parallel_Module(.xml) will be run.");
            Console.WriteLine("           NOTE: Config file name must be less than 50 characters long, ");
            Console.WriteLine("           and contain only these characters: A-Z, a-z, 0-9, -, _ ");
            Console.WriteLine("           Select a config xml file to use and omit the .xml extension");
            Console.WriteLine("           Example:");
            Console.WriteLine("           Parallel_Module.exe -config Parallel_Math");
            Console.WriteLine("");
            Console.WriteLine(" -resultName = The resultName switch provides a way to name the results file, ");
            Console.WriteLine("               if this switch is not used the default is (Parallel_Module name)_Results.txt.");
            Console.WriteLine("               NOTE: Config file name must be less than 50 characters long, ");
            Console.WriteLine("               and contain only these characters: A-Z, a-z, 0-9, -, _ ");
            Console.WriteLine("               Enter (Results_File_Name) desired and omit the .txt extension");
            Console.WriteLine("               Example :");
            Console.WriteLine("               Parallel_Module.exe -resultName My_Parallel_Module_Results-0001");
            Console.WriteLine("");
            Console.WriteLine(" -nographics = This option will disable any graphics test in the parallel test config file, ");
            Console.WriteLine("               graphics tests are defined in the xml file with GraphicsModule parameter true or false.");
            Console.WriteLine("               Example:");
            Console.WriteLine("               Parallel_Module.exe -nographics");
            Console.WriteLine("");
            Console.WriteLine(" -c = This option will display text in various colors.");
            Console.WriteLine("      Example:");
            Console.WriteLine("      Parallel_Module.exe - c");
            Console.WriteLine("");
            Console.WriteLine(" -s = Time in seconds to perform the test.");
            Console.WriteLine("      Example:");
            Console.WriteLine("      Parallel_Module.exe - s 20");
            Console.WriteLine("");
            Console.WriteLine(" -m = Time in minutes to perform the test.");
            Console.WriteLine("      Example:");
            Console.WriteLine("      Parallel_Module.exe - m 1");
            Console.WriteLine("");
            Console.WriteLine(" -hrs = Time in hours to perform the test.");
            Console.WriteLine("      Example:");
            Console.WriteLine("      Parallel_Module.exe - hrs 2");
            Console.WriteLine("");
            Console.WriteLine("NOTE: The execution time for Parallel_Module.exe is dependent on the time ");
            Console.WriteLine("parameters set for the test modules in the Parallel_Module config xml file.");
            Console.WriteLine("You can view the Parallel Modules in the Parallel_Module config xml file.");
            Console.WriteLine("Setting a time parameter as above will overwrite the time parameters in Parallel_Module config xml file.");
            Console.WriteLine("");
            Console.WriteLine("Dependencies:");
            Console.WriteLine("Relevant Parallel_Module -config xml file");
            Console.WriteLine("Individual Parallel Test Modules dependencies");
            Console.WriteLine("");
            Console.WriteLine("Copyright(C) 2018 - 2023, Intel Corporation");
            Console.WriteLine("");
        }
        /// <summary>
        /// Copies the user-chosen results name into ResultsFile.
        /// </summary>
        static void Set_ResultsFile()
        {
            GlobalVars.ResultsFile = GlobalVars.User_ResultsName;
        }

        /// <summary>
        /// Opening with FileShare.None fails while any other handle to the file is open. A
        /// successful open is closed in finally, so the probe holds no handle after it returns. A
        /// missing file also returns true, because FileNotFoundException derives from IOException.
        /// </summary>
        public static bool IsFileLocked(FileInfo file)
        {
            FileStream stream = null;

            try
            {
                stream = file.Open(FileMode.Open, FileAccess.ReadWrite, FileShare.None);
            }
            catch (IOException)
            {
                //the file is unavailable because it is:
                //still being written to
                //or being processed by another thread
                //or does not exist (has already been processed)
                return true;
            }
            finally
            {
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }
    }
    
    /// <summary>
    /// Each check takes a path and returns false for a missing file instead of throwing.
    /// </summary>
    public static class ValidateInput
    {
        /// <summary>
        /// True only when the file exists and the certificate of its Authenticode signature
        /// builds a trusted chain that is not revoked. The signature over the file's own content
        /// is not checked here. An unsigned file throws, and the catch turns that into false.
        /// </summary>
        public static bool ValidateDigCert(string sFile)
        {
            try
            {
                if (File.Exists(sFile))
                {
                    // CreateFromSignedFile reads the signer certificate from the file's
                    // Authenticode signature. The new X509Chain uses its default policy, and Build
                    // returns false rather than throwing when the chain fails.
                    if (new X509Chain().Build(new X509Certificate2(X509Certificate.CreateFromSignedFile(sFile))))
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// GetAssemblyName throws for a file that is not a .NET assembly, and the catch turns that
        /// into false. An assembly without a strong name has an empty public key token.
        /// </summary>
        public static bool ValidateStrongName(string sFile)
        {
            try
            {
                if (File.Exists(sFile))
                {
                    // BitConverter.ToString writes each byte as two hex digits joined by hyphens
                    // and returns "" for an empty array, so any non-empty result means a token is
                    // present.
                    if (System.BitConverter.ToString(AssemblyName.GetAssemblyName(sFile).GetPublicKeyToken()) != "")
                    {
                        return true;
                    }
                    return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns true only for an existing file that carries the ReparsePoint attribute. A
        /// missing file or unreadable attributes show a message box and return false, so callers
        /// must check that the file exists on their own, as Main does.
        /// </summary>
        public static bool ValidateSymLink(string sFile)
        {
            FileInfo file = new FileInfo(sFile);
            bool bFlag = false;
            try
            {
                if (File.Exists(sFile) != true)
                {
                    throw new Exception("File " + sFile + " does not exist..!!..");
                }
                else
                {
                    // The ReparsePoint flag is set for symbolic links, junctions and other reparse
                    // points alike.
                    bFlag = file.Attributes.HasFlag(FileAttributes.ReparsePoint);
                }
            }
            catch(Exception)
            {
                MessageBox.Show("File " + sFile + " Attributes could not be read..!!..");
            }
            return bFlag;
        }
    }
}
