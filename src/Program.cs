/*
 * Command-line entry point. It takes one existing pfs file, attaches file and console loggers and
 * requests the licence. Only when the licence is granted does it load the input and run the dfs2
 * or dfsu analysis, chosen by the extension of the result file. Failures during loading or
 * analysis are logged rather than rethrown. After every licensed attempt, the finally block logs
 * completion and releases the licence.
 */
using System;
using System.IO;

namespace LANNOLOR.HazardMapping.Engine
{
    static class Program
    {
        private const string module = @"MF_WorkBench"; //protection license
        static bool hasLicenseMF_WorkBench = false;

        [STAThread]
        static void Main(string[] args)
        {
            if (IsValidArgs(args))
            {
                RunEngine(args[0]);
            }
        }

        public static void RunEngine(string input)
        {
            #region init fields
            // Help=An engine used to calculate inundation and hazard index.
            string pfsFileName = input;
            string folder = Path.GetDirectoryName(pfsFileName);
            // The log sits beside the input with its extension replaced; for example,
            // C:\Run\Test.pfs logs to C:\Run\Test.log.
            string logFileName = Path.ChangeExtension(pfsFileName, "log");

            // The loggers are attached before the licence check, so a refused licence is still
            // recorded in the file and on the console.
            InitializeLogger(logFileName);
            #endregion

            #region Validate license
            CheckLicense();
            #endregion

            if (hasLicenseMF_WorkBench)
            {
                #region write log properties to idf file
                SingletonLogger.Instance.Info("MESSAG Flood Mapping engine started.");
                SingletonLogger.Instance.Info("MESSAG Loading input pfs file.");
                #endregion

                try
                {
                    #region read input file
                    ToolInputPfsFile inputPfs = new ToolInputPfsFile();
                    inputPfs.Load(pfsFileName);
                    #endregion

                    HazardAnalysis hazardAnalyser = new HazardAnalysis(inputPfs);

                    #region perform analysis
                    // IsGridBasedResult is true only when the result file's extension is exactly
                    // .dfs2; every other result file takes the dfsu path.
                    if (inputPfs.IsGridBasedResult)
                        hazardAnalyser.ExecuteDFS2Analysis();
                    else
                        hazardAnalyser.ExecuteDFSuAnalysis();
                    #endregion
                }
                catch (OutOfMemoryException)
                {
                    // OutOfMemoryException is caught ahead of the general handler so it gets its
                    // own message. Both handlers only log, so Main returns normally after a failed
                    // run.
                    SingletonLogger.Instance.Info(@"MESSAG Running engine failed: Do not have enough memory to run the engine.");
                }
                catch (Exception ex)
                {
                    SingletonLogger.Instance.Info(@"MESSAG Running engine failed: " + ex.Message);
                }
                finally
                {
                    // Runs after success or any caught failure, so the licence requested in
                    // CheckLicense is released every time it was granted.
                    SingletonLogger.Instance.Info(@"MESSAG Engine finish.");

                    // release license
                    LicenseWrapperSimple.ReleaseLicenseWin(module, "");
                }
            }
            else
            {
                // No release is made on this path because no licence was granted.
                SingletonLogger.Instance.Info("License is not acquired.  Simulation will not start.");
            }
        }
        /// <summary>
        /// validate license
        /// </summary> 
        private static void CheckLicense()
        {
            const int Edition = 2017;
            // Requests the module with Edition as the major version, zeros for the other numeric
            // limits, empty strings and 111 as rndNum. The wrapper has already removed the rndNum
            // offset, so only 0 sets the flag.
            int retVal = LicenseWrapperSimple.RequestLicenseWin(111, module, "",
                Edition, 0, 0, 0, "", "", 1);
            hasLicenseMF_WorkBench = (retVal == 0);
        }

        #region initialize logger
        private static void InitializeLogger(string logFile)
        {
            ILog file = new LogToFile(logFile);
            SingletonLogger.Instance.Attach(file);

            ILog console = new LogToConsole();
            SingletonLogger.Instance.Attach(console);
        }
        #endregion

        private static bool IsValidArgs(string[] args)
        {
            // Accepts exactly one non-empty argument that names an existing file. Anything else
            // prints the usage text, and the engine does not run.
            if (args != null && args.Length == 1 && !String.IsNullOrEmpty(args[0]) && File.Exists(args[0]))
                return true;

            Console.WriteLine("Invalid parameters:");
            Console.WriteLine("    need to specify input pfs file and make sure this file exists.");

            Console.WriteLine("Example: ");
            Console.WriteLine("    LANNOLOR.FloodMapping.Engine.exe \"C:\\Test Folder\\Test.pfs\"");
            return false;
        }
    }
}
