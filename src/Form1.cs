using System;
using System.IO;
using System.Xml;
using System.Windows.Forms;
using System.ComponentModel;
using System.Diagnostics;


namespace Parallel_Module
{
    public partial class Form1 : Form
    {
        /// <summary>
        /// Set only in the constructor. The completion handler compares the finished count against
        /// it to detect the last module.
        /// </summary>
        int ModuleCount;

        // ARRAYS 200 user defined
        //
        // Array of running threads
        BackgroundWorker[] ModuleRunArray = new BackgroundWorker[10000];
        // Array of completed threads
        BackgroundWorker[] ModuleCheckCompleted = new BackgroundWorker[10000];
        // Array of module names
        string[] ModuleName = new string[200];
        // Array of module Enable / Diasble
        string[] ModuleEnable = new string[200];
        // Array of module Parameters
        string[] ModuleParam = new string[200];
        // Array of module Graphics / !Graphics
        string[] ModuleGraphics = new string[200];
        // Array of module names without .exe
        string[] ModuleName_NoExe = new string[200];
        // Array of Module exist codes
        int[] ModuleExitCode = new int[200];
        // Array of invalid exit codes
        bool[] InvalidExitCode = new bool[200];
        // Array of process ID - 
        //      allows termination of process if fail occures 
        int[] ModuleProcessId = new int[1000];

        // Status of module failure, used to terminate other tests
        bool ModuleFailed;

        /// <summary>
        /// GlobalVars.Par_Mod_Name, Par_Mod_Version, ResultsFile and ModuleParam must be set before
        /// the form is created, because this constructor reads them and starts every module.
        /// </summary>
        public Form1()
        {
            InitializeComponent();
            // The form is kept hidden throughout; all progress goes to the console.
            Visible = false;
            ModuleFailed = false;
            // Reset so the completion count starts at zero for this run.
            GlobalVars.ModuleCompleted_Count = 0;

            // Init Console
            Console.WriteLine(GlobalVars.Par_Mod_Name);
            Console.WriteLine("Version - " + GlobalVars.Par_Mod_Version);
            Console.WriteLine("");
            Console.WriteLine("Parsing " + GlobalVars.Par_Mod_Name + ".xml");

            // Init ResultsFile - overwrites or creates new file
            try
            {
                // Creates ResultsFile with Module Name, Version and Start Time
                CreateResultsFileHeader();
            }
            catch (SystemException)
            {
                // Any SystemException while writing the header, such as denied access, ends the
                // run with code 2 before any module starts.
                MessageBox.Show("Error encountered creating '" + GlobalVars.ResultsFile + 
                        "'\n..!!..Write Access to the application folder is denied" + 
                        "..!!..");
                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                Environment.Exit(GlobalVars.ExitCode);
            }
            
            // Count Modules
            ModuleCount = 0;

            // Find xml configuration file
            string ConfigFilePathAndName = CONSTANTS.INTEL_PROCESSOR_DIAGNOSTIC_TOOL_INSTALL_PATH + "\\" + GlobalVars.Par_Mod_Name + ".xml";

            // A true result means the config path is a symbolic link, and loading stops with code
            // 2.
            if (ValidateInput.ValidateSymLink(ConfigFilePathAndName))
            {
                MessageBox.Show("File " + ConfigFilePathAndName + " SymLink detected..!!..");
                GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                Environment.Exit(GlobalVars.ExitCode);
            }

            // Assing xml document a variable
            XmlDocument doc = new XmlDocument();
            doc.Load(ConfigFilePathAndName);

            // Each Module node must carry Name, Enable and GraphicsModule attributes, and at most
            // 200 nodes fit the per-module arrays. Parameters are taken from
            // GlobalVars.ModuleParam by position, so its i-th entry belongs to the i-th Module
            // node in document order.
            foreach (XmlNode node in doc.SelectNodes("/Parallel_Module/Module"))
            {
                // Node External data values
                ModuleName[ModuleCount] = node.Attributes["Name"].InnerText;
                ModuleEnable[ModuleCount] = node.Attributes["Enable"].InnerText;
                ModuleGraphics[ModuleCount] = node.Attributes["GraphicsModule"].InnerText;
                // Node internal data values
                ModuleParam[ModuleCount] = GlobalVars.ModuleParam[ModuleCount];

                // Create Module_NoExe without .exe
                // Keeps the text before the first dot: "mem.test.exe" gives "mem". A name without
                // a dot is kept whole.
                ModuleName_NoExe[ModuleCount] = ModuleName[ModuleCount].Split('.')[0];

                if (GlobalVars.User_ResultsName != null)
                {
                    // The child writes its own log under this name. For "cpu.exe" and a user name
                    // "run1.txt" it gets " -resultName cpu_run1.txt", which AppendResultFileBody
                    // later looks for in the install folder. Both name rules must stay the same.
                    ModuleParam[ModuleCount] = ModuleParam[ModuleCount] + " -resultName " + ModuleName_NoExe[ModuleCount] + "_"
                         + GlobalVars.User_ResultsName;
                }

                // Count Modules
                ModuleCount++;
            }

            // Initail programming of modules to be run
            for (int i = 0; i < ModuleCount; i++)
            {
                // Only the first ModuleCount entries of the worker array are filled.
                ModuleRunArray[i] = new BackgroundWorker();
                ModuleRunArray[i].WorkerSupportsCancellation = true;

                // Maps run thread functions to module
                ModuleRunArray[i].DoWork += new DoWorkEventHandler(ModuleWorker_DoWork);
                ModuleRunArray[i].ProgressChanged += new ProgressChangedEventHandler(ModuleWorker_ProgressChanged);
                ModuleRunArray[i].RunWorkerCompleted += new RunWorkerCompletedEventHandler(ModuleWorker_RunWorkerCompleted);
                // 99 is a placeholder until DoWork stores the real exit code. A code matching none
                // of the known constants is treated as a fail.
                ModuleExitCode[i] = 99;
            }
            
            // Starts process of runing each module
            for (int i = 0; i < ModuleCount; i++)
            {
                // Runs each module - Sending each array index and curent module id
                ModuleRunArray[i].RunWorkerAsync(i);
            }

        }   //  End main function


        // MODULE THREADS

        // Processes module run
        public void ModuleWorker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Save module Id for termination
            int id = (int)e.Argument;

            // Check module enable
            if (ModuleEnable[id].ToUpper() == "TRUE")
            {
                // Check run graphics and if module is to run graphics 
                if (GlobalVars.RunGraphics.ToUpper() == "FALSE" && 
                        ModuleGraphics[id].ToUpper() == "TRUE")
                {
                    Console.WriteLine("Module " + ModuleName[id] + " Disabled");
                    // Module not tested
                    ModuleExitCode[id] = CONSTANTS.ExitCode_Skip;
                }

                // Runs the module
                else
                {
                    Console.WriteLine("Running Module " + ModuleName[id] + " " + ModuleParam[id]);

                    // Runs module
                    using (Process module = new Process())
                    {
                        module.StartInfo.RedirectStandardOutput = true;
                        module.StartInfo.RedirectStandardError = true;
                        // Must be false for the stream redirection above to work.
                        module.StartInfo.UseShellExecute = false;
                        module.StartInfo.CreateNoWindow = false;

                        module.StartInfo.FileName = ModuleName[id];
                        module.StartInfo.Arguments = ModuleParam[id];
                        module.StartInfo.WorkingDirectory = CONSTANTS.INTEL_PROCESSOR_DIAGNOSTIC_TOOL_INSTALL_PATH;

                        module.Start();
                        // The error stream is read in the background and dropped, so a module that
                        // writes more to it than the pipe holds does not block.
                        module.BeginErrorReadLine();

                        // save process for termination if fail occurs
                        ModuleProcessId[id] = module.Id;

                        // Reading standard output to the end before WaitForExit keeps the child
                        // from blocking on a full output pipe. The output reaches the console in
                        // one piece, only after the module closes it.
                        Console.WriteLine(module.StandardOutput.ReadToEnd());

                        module.WaitForExit();

                        // A module killed after another one failed keeps the terminated code that
                        // the completion handler stored for it.
                        if (ModuleExitCode[id] != CONSTANTS.ExitCode_SysErr)
                        {
                            ModuleExitCode[id] = module.ExitCode;
                        }
                    }
                }
            }
            else
            {
                Console.WriteLine("Module " + ModuleName[id] + " Disabled");
                // Module not tested
                ModuleExitCode[id] = CONSTANTS.ExitCode_Skip;
            }
            // The completion handler learns which module finished from this value.
            e.Result = id;
        }

        // Show module run progress  - 
        // Called by ReportProgress()
        private void ModuleWorker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
        }

        // Show module completed message
        public void ModuleWorker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Runs on the form's thread because every worker was started from the constructor, so
            // completion handlers never overlap. The finished count and ModuleFailed rely on that.
            // The module index comes back through e.Result, set at the end of DoWork. When DoWork
            // threw, for example because the module could not be started, e.Result cannot be read:
            // the index is then the worker's own, and the module keeps the placeholder exit code.
            int id = e.Error == null ? (int)e.Result : Array.IndexOf(ModuleRunArray, sender);

            // Assumed invalid until one of the known exit codes below clears it. A code that no
            // block matches reaches the final block and is handled as a fail.
            InvalidExitCode[id] = true;

            if (ModuleExitCode[id] == CONSTANTS.ExitCode_Pass)
            {
                InvalidExitCode[id] = false;
                // Color is optional, and ResetColor runs either way so the next line starts plain.
                if (GlobalVars.SetColor)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                }
                Console.WriteLine("Module " + ModuleName[id] + " Completed - Pass");
                Console.ResetColor();
            }

            // Software validation case for 3 Strike Test
            // Process returned a failure - error code 1
            if (ModuleExitCode[id] == CONSTANTS.ExitCode_Fail)
            {
                InvalidExitCode[id] = false;
                if (GlobalVars.SetColor)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                Console.WriteLine("Module " + ModuleName[id] + " Completed - Fail");
                Console.ResetColor();

                // Terminate all runing modules - if fail occured 
                if (!ModuleFailed)
                {
                    for (int i = 0; i < ModuleCount; i++)
                    {
                        if (ModuleEnable[i].ToUpper() == "TRUE" && id != i)
                        {
                            try
                            {
                                // Set before the lookup so the flag holds even when the process is
                                // already gone and GetProcessById or Kill throws.
                                ModuleFailed = true;
                                Process.GetProcessById(ModuleProcessId[i]).Kill();
                                // The other module is recorded as terminated so the summary and
                                // the results file report it that way.
                                ModuleExitCode[i] = CONSTANTS.ExitCode_SysErr;
                            }
                            catch (SystemException)
                            {
                                Console.WriteLine("Module " + ModuleName[id]
                                        + " terminated with status Fail");
                            }
                        }
                    }
                }
            }

            // Process returned an terminated test - error code 2
            if (ModuleExitCode[id] == CONSTANTS.ExitCode_SysErr)
            {
                InvalidExitCode[id] = false;
                if (GlobalVars.SetColor)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                Console.WriteLine("Module " + ModuleName[id] + " Completed - Terminated");
                Console.ResetColor();

                // Terminate all runing modules - if fail occured 
                if (!ModuleFailed)
                {
                    for (int i = 0; i < ModuleCount; i++)
                    {
                        if (ModuleEnable[i].ToUpper() == "TRUE" && id != i)
                        {
                            try
                            {
                                ModuleFailed = true;
                                Process.GetProcessById(ModuleProcessId[i]).Kill();
                                ModuleExitCode[i] = CONSTANTS.ExitCode_SysErr;
                            }
                            catch (SystemException)
                            {
                                Console.WriteLine("Module " + ModuleName[id]
                                        + " terminated with user exit");
                            }
                        }
                    }
                }
            }

            // Arch State Test Only
            // Process returned a pass - 
            // exit code = 3 - Arch State Test Passed
            if (ModuleExitCode[id] == CONSTANTS.ExitCode_ArchPass)
            {
                InvalidExitCode[id] = false;
                if (GlobalVars.SetColor)
                {
                    Console.ForegroundColor = ConsoleColor.Green;
                }
                Console.WriteLine("Module " + ModuleName[id] + " Completed - Pass");
                Console.ResetColor();
            }

            if (ModuleExitCode[id] == CONSTANTS.ExitCode_InvalidParamError)
            {
                InvalidExitCode[id] = false;
                if (GlobalVars.SetColor)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                Console.WriteLine("Module " + ModuleName[id] + " Completed With Invalid Parameter - Fail");
                Console.ResetColor();

                // Terminate all runing modules - if fail occured 
                if (!ModuleFailed)
                {
                    for (int i = 0; i < ModuleCount; i++)
                    {
                        if (ModuleEnable[i].ToUpper() == "TRUE" && id != i)
                        {
                            try
                            {
                                ModuleFailed = true;
                                Process.GetProcessById(ModuleProcessId[i]).Kill();
                                ModuleExitCode[i] = CONSTANTS.ExitCode_SysErr;
                            }
                            catch (SystemException)
                            {
                                Console.WriteLine("Module " + ModuleName[id]
                                        + " terminated with Invalid Parameter");
                            }
                        }
                    }
                }
            }

            // Four vcore iso freq nonth case
            // Process returned a pass with config missmatched  - 
            // exit code = 5 - Pass - With Config Miss Match
            if (ModuleExitCode[id] == CONSTANTS.ExitCode_ConfigMissmatch)
            {
                InvalidExitCode[id] = false;
                if (GlobalVars.SetColor)
                {
                    Console.ForegroundColor = ConsoleColor.Yellow;
                }
                Console.WriteLine("Module " + ModuleName[id] + " Completed With Config Missmatch - Pass");
                Console.ResetColor();
            }

            // Module skipped - not tested
            if (ModuleExitCode[id] == CONSTANTS.ExitCode_Skip)
            {
                InvalidExitCode[id] = false;
                // Not-tested lines print in the default color even when SetColor is on.
                Console.ResetColor();
                Console.WriteLine("Module " + ModuleName[id] + " Not Tested");
            }



            // Process did not return an approved error code - 
            //      will be called if Module Faults or inadequate handling
            //      of exit code processing within the module
            // Inable to determine pass / fail
            if (InvalidExitCode[id])
            {
                if (GlobalVars.SetColor)
                {
                    Console.ForegroundColor = ConsoleColor.Red;
                }
                Console.WriteLine("Module " + ModuleName[id] + " Completed - Fail");
                Console.WriteLine("No valid errorcode returned");
                Console.WriteLine("Error Code = " + ModuleExitCode[id].ToString());
                Console.ResetColor();

                // Terminate all runing modules - if fail occured 
                if (!ModuleFailed)
                {
                    for (int i = 0; i < ModuleCount; i++)
                    {
                        if (ModuleEnable[i].ToUpper() == "TRUE" && id != i)
                        {
                            try
                            {
                                ModuleFailed = true;
                                Process.GetProcessById(ModuleProcessId[i]).Kill();
                                ModuleExitCode[i] = CONSTANTS.ExitCode_SysErr;
                            }
                            catch (SystemException)
                            {
                               Console.WriteLine("Module " + ModuleName[id] 
                                       + " terminated with no errorcode");
                            }
                        }
                    }
                }
            }

            // Count Completed Modules
            GlobalVars.ModuleCompleted_Count++;

            // Used to determine total error code
            // All Modules have passed
            if (ModuleCount == GlobalVars.ModuleCompleted_Count)
            {
                // Starts at Pass; only the scan below changes it.
                GlobalVars.ExitCode = CONSTANTS.ExitCode_Pass;

                // Parse for By Pass Flags
                for (int i = 0; i < ModuleCount; i++)
                {
                    // By Pass - Pass Case
                    InvalidExitCode[i] = true;
                    if (ModuleExitCode[i] == CONSTANTS.ExitCode_Pass)
                    {
                        InvalidExitCode[i] = false;
                    }
                    if (ModuleExitCode[i] == CONSTANTS.ExitCode_Skip)
                    {
                        InvalidExitCode[i] = false;
                    }

                    // Fail
                    if (ModuleExitCode[i] == CONSTANTS.ExitCode_Fail)
                    {
                        InvalidExitCode[i] = false;
                        GlobalVars.ExitCode = CONSTANTS.ExitCode_Fail;
                        break;
                    }

                    // Terminated
                    if (ModuleExitCode[i] == CONSTANTS.ExitCode_SysErr)
                    {
                        InvalidExitCode[i] = false;
                        GlobalVars.ExitCode = CONSTANTS.ExitCode_SysErr;
                        break;
                    }

                    // By Pass - software valaidation
                    if (ModuleExitCode[i] == CONSTANTS.ExitCode_ArchPass)
                    {
                        InvalidExitCode[i] = false;
                        GlobalVars.ExitCode = CONSTANTS.ExitCode_ArchPass;
                    }

                    // Invalid parameter error
                    if (ModuleExitCode[i] == CONSTANTS.ExitCode_InvalidParamError)
                    {
                        InvalidExitCode[i] = false;
                        GlobalVars.ExitCode = CONSTANTS.ExitCode_InvalidParamError;
                        break;
                    }

                    // Set config missmatched by pass - VC ISO FREQ NONTH
                    if (ModuleExitCode[i] == CONSTANTS.ExitCode_ConfigMissmatch)
                    {
                        InvalidExitCode[i] = false;
                        GlobalVars.ExitCode = CONSTANTS.ExitCode_ConfigMissmatch;
                    }


                    // By pass - cases that do not report valid erro code - 99
                    if (InvalidExitCode[i])
                    {
                        GlobalVars.ExitCode = CONSTANTS.ExitCode_Fail;
                        break;
                    }
                }

                Console.WriteLine("");

                // Pass
                if (GlobalVars.ExitCode == CONSTANTS.ExitCode_Pass)
                {
                    if (GlobalVars.SetColor)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                    }
                    Console.WriteLine("Result - Pass");
                    Console.ResetColor();
                    AppendResultFilePass();
                }

                // Fail
                if (GlobalVars.ExitCode == CONSTANTS.ExitCode_Fail)
                {
                    if (GlobalVars.SetColor)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                    }
                    Console.WriteLine("Result - Fail");
                    Console.ResetColor();
                    AppendResultFileFail();
                }

                // Terminated
                if (GlobalVars.ExitCode == CONSTANTS.ExitCode_SysErr)
                {
                    if (GlobalVars.SetColor)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                    }
                    Console.WriteLine("Result - Fail");
                    Console.ResetColor();
                    AppendResultFileFail();
                }

                // ARCH ARRY DATA validation - used only to verify software
                if (GlobalVars.ExitCode == CONSTANTS.ExitCode_ArchPass)
                {
                    if (GlobalVars.SetColor)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                    }
                    Console.WriteLine("Result - Pass");
                    Console.ResetColor();
                    AppendResultFilePass();
                }

                // Invalid parameter error
                if (GlobalVars.ExitCode == CONSTANTS.ExitCode_InvalidParamError)
                {
                    if (GlobalVars.SetColor)
                    {
                        Console.ForegroundColor = ConsoleColor.Red;
                    }
                    Console.WriteLine("Result - Fail");
                    Console.ResetColor();
                    AppendResultFileFail();
                }

                // VC ISO FREQ with Missatched config - passed
                if (GlobalVars.ExitCode == CONSTANTS.ExitCode_ConfigMissmatch)
                {
                    if (GlobalVars.SetColor)
                    {
                        Console.ForegroundColor = ConsoleColor.Green;
                    }
                    Console.WriteLine("Result - Pass");
                    Console.ResetColor();
                    AppendResultFilePass();
                }

                // Create ResultsFile by appending test results to 
                //  module names - with end time
                AppendResultFileBody();

                // Ends the process from inside the handler with the overall code. The form is
                // never closed through its own events.
                Environment.Exit(GlobalVars.ExitCode);
            }
        }

        // Initialize form
        private void Form1_Load(object sender, EventArgs e)
        {
            // Zero opacity keeps the form from flashing before Shown hides it.
            Opacity = 0.0;
        }

        // Hide form - Console runs until all Transition 
        //  modules have completed
        private void Form1_Shown(object sender, EventArgs e)
        {
            Visible = false;
            // Visible is already false here, so raising the opacity does not bring the form into
            // view.
            Opacity = 100;
        }

        private void Form1_FormClosed(object sender, FormClosedEventArgs e)
        {

        }

        private void Form1_FormClosing(object sender, FormClosingEventArgs e)
        {
            
        }

        // Creates ResultsFile with Module Name, Version and Start Time
        private void CreateResultsFileHeader()
        {
            // Local time in the current culture's format.
            GlobalVars.Start_Time = DateTime.Now.ToString();

            string[] ResultsFile_Header = { GlobalVars.Par_Mod_Name + " Test" + Environment.NewLine +
                            "Module Version: " + GlobalVars.Par_Mod_Version + Environment.NewLine +
                            "Start Time: " + GlobalVars.Start_Time + Environment.NewLine
                            };

            // AppendAllText creates the file when it is absent and otherwise adds to its end.
            System.IO.File.AppendAllText(GlobalVars.ResultsFile, ResultsFile_Header[0]); 
        }

        // Append ResultsFile to show got pass:
        //      test result - pass
        private void AppendResultFilePass()
        {
            string[] ResultsFile_Body = {"Test Result - PASS" };
            // A line holding one space separates blocks; AppendAllLines adds the line break.
            string[] ResultsFile_Body_Append = { " " };

            System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body);
            System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body_Append);
        }

        // Append ResultsFile to show got FAIL:
        //      test result - FAIL
        private void AppendResultFileFail()
        {
            string[] ResultsFile_Body = { "Test Result - FAIL" };
            string[] ResultsFile_Body_Append = { " " };

            System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body);
            System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body_Append);
        }

        // Append ResultsFile to show got Module Name:
        //      pass or fail message
        private void AppendResultFileBody()
        {
            // Write Module Names with Pass or Fail test result
            for (int i = 0; i < ModuleCount; i++)
            {
                if (ModuleExitCode[i] == CONSTANTS.ExitCode_Pass)
                {
                    string[] ResultsFile_Body = { "Module " + ModuleName[i] +
                                    " Completed - Pass"
                                    };
                    System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body);
                }

                // Software validation case for 3 strike Test
                if (ModuleExitCode[i] == CONSTANTS.ExitCode_Fail)
                {
                    string[] ResultsFile_Body = {
                            "Module " + ModuleName[i] + " Completed - Fail"
                            };
                    System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body);
                }

                // Module did not complete - killed by program
                if (ModuleExitCode[i] == CONSTANTS.ExitCode_SysErr)
                {
                    string[] ResultsFile_Body = {
                            "Module " + ModuleName[i] + " Completed - Terminated"
                            };
                    System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body);
                }

                // Arch State Test
                if (ModuleExitCode[i] == CONSTANTS.ExitCode_ArchPass)
                {
                    string[] ResultsFile_Body = {
                            "Module " + ModuleName[i] + " Completed - Pass"
                            };
                    System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body);
                }

                if (ModuleExitCode[i] == CONSTANTS.ExitCode_InvalidParamError)
                {
                    string[] ResultsFile_Body = {
                            "Module " + ModuleName[i] + " Completed With Invalid Parameter - Fail"
                            };
                    System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body);
                }

                // 4 Vcore Test / Four Vcore iso freq nonth test config Missmatched
                if (ModuleExitCode[i] == CONSTANTS.ExitCode_ConfigMissmatch)
                {
                    string[] ResultsFile_Body = {
                            "Module " + ModuleName[i] + " Completed With Config Missmatch - Pass"
                            };
                    System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Body);
                }

            }
            // Append spaces
            string[] ResultsFile_Append = { " " };
            System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Append);

            // Append Pass / Fail 
            // Print Pass / Fail
            GlobalVars.End_Time = DateTime.Now.ToString();
            for (int i = 0; i < ModuleCount; i++)
            {
                string resultsName = CONSTANTS.ResultsFileName;
                if (GlobalVars.User_ResultsName != null)
                {
                    resultsName = GlobalVars.User_ResultsName;
                }

                ModuleName_NoExe[i] = ModuleName[i].Split('.')[0];

                // Must match the name built for -resultName in the constructor. Without a user
                // name the default CONSTANTS.ResultsFileName is used. A module that wrote no such
                // file adds nothing here.
                string ResultsFile_Inc = CONSTANTS.INTEL_PROCESSOR_DIAGNOSTIC_TOOL_INSTALL_PATH + "\\"
                        + ModuleName_NoExe[i] + "_" + resultsName;

                if (File.Exists(ResultsFile_Inc))
                {
                    System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Append);

                    try
                    {
                        System.IO.File.AppendAllLines(GlobalVars.ResultsFile,
                            System.IO.File.ReadAllLines(ResultsFile_Inc));
                    } catch (Exception)
                        {
                        // A read failure only warns; the separator line and the footer are still
                        // written.
                        Console.WriteLine("Exception occurred. Results file may be truncated..!!..");
                        }

                    System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Append);
                }
            }
            
            string[] ResultsFile_Footer = { GlobalVars.Par_Mod_Name };
            string[] ResultsFile_Footer_2 = { "End Time: " + GlobalVars.End_Time };
            System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Footer);
            System.IO.File.AppendAllLines(GlobalVars.ResultsFile, ResultsFile_Footer_2);
        }

        // Determins if a file is locked
        //  return true for locked
        //  return false for not locked
        public static bool IsFileLocked(System.IO.FileInfo file)
        {
            FileStream stream = null;

            try
            {
                // An exclusive read-write open fails while any other handle to the file is open.
                // Denied access is not an IOException, so it propagates to the caller instead of
                // returning true.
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
                // Closes the probe so the check itself leaves no lock behind.
                if (stream != null)
                    stream.Close();
            }

            //file is not locked
            return false;
        }

    }   //  End class Form1 : Form

    public static class GlobalVars
    {
        // Global Data
        public static string Par_Mod_Name;
        public static string Par_Mod_Version;
        public static int ModuleCompleted_Count = 0;
        public static int ExitCode = CONSTANTS.ExitCode_Pass;
        public static string ResultsFile;
        public static string Start_Time;
        public static string End_Time;
        public static string Param_Time;
        public static string Set_Time;
        public static bool SetColor = false;
        public const string Par_Mod_Path = "C:\\Program Files\\Intel Corporation\\Intel Processor Diagnostic Tool";
        public static int ModuleCount;
        public static bool bSymLink = false;
        public static bool bIsFileSymLink = false;

        // ARRAYS
        //
        public static string User_ResultsName = null;
        // Command line arguments: 
        //      validates all arguments passed
        public static string[] ModuleName = new string[200];
        // Array of module enable / disable
        public static string[] ModuleEnable = new string[200];
        // Array of module Parameters
        public static string[] ModuleParam = new string[200];
        // Array of module Graphics / !Graphics
        public static string[] ModuleGraphics = new string[200];
        // Array of module names without .exe
        public static string[] ModuleName_NoExe = new string[200];
        // Array of Module exist codes  
        public static int[] ModuleExitCode = new int[200];

        // **Ok to modify these params - updates from this program's builder
        public static string RunGraphics = "true";
        public static string ConfigFile = null;
        // **Ok to modify these params - updates from this program's builder
    }  // End class Globalvars

} // End Namespace
