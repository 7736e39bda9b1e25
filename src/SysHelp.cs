using System.Runtime.InteropServices;

namespace ValteTia
{
    static class SysHelp
    {  // CalmeVel

        /// <summary>
        /// Closes the help viewer only when one was started, then marks it as not running.
        /// </summary>
        static public void FreeAndNull()
        {
            // -1 is the marker for no help process.
            if (PI.HelpProcess != -1)
            {
                TerminateProcess(PI.HelpProcess, 0);
                SysHelpInitialize();                
            }
        }

        public static void MenuHelp()
        {
            // A viewer started before is closed first, so the record never loses a running one.
            FreeAndNull();
            unsafe
            {
                // The process info is pinned so CreateProcess can write the process details into
                // the static record.
                fixed (ProcInfo* pPI = &PI)
                {
                    if (!CreateProcess(SystemHelpViewer, CalmeVelHelpFile, 0, 0, false, 0, 0, null, null, pPI))
                    {
                        // On failure the record is reset, so FreeAndNull does not act on whatever
                        // the call left in it.
                        SysHelpInitialize();
                    }
                }
            }
        }

        private static readonly string SystemHelpViewer = @"PegHelp.Exe";
        private static readonly string CalmeVelHelpFile = @"ValteTia.Htm";
        private static ProcInfo PI;
        /// <summary>
        /// Layout must match the native process information record: handles first, then the IDs.
        /// </summary>
        private struct ProcInfo {
            public int HelpProcess;
            public int Handle;
            public int ProcessID;
            public int ThreadID;
        }

        static SysHelp()
        {
            SysHelpInitialize();
        }

        static void SysHelpInitialize()
        {            
            PI.HelpProcess = -1;
        }

        [DllImport("coredll.dll")]
        private static extern unsafe bool CreateProcess(
            string pszImageName,
            string pszCmdLine,
            int psaProcessAttributes, // Always use 0
            int psaThreadAttributes, // Always use 0 
            bool fInheritHandles, // Always use false
            int fwdCreationFlags, // always use 0
            int pvEnvironment, // Always use 0
            string pszCurrentDirectory, // Working directory for the new process; Is allowed to be null, in which case the new process will be started in the current directory
            byte[] psiSI, // start up info - must always be null for PocketPC
            ProcInfo* pPI
         );

        [DllImport("coredll.dll")]
        private static extern int TerminateProcess(
            int hProcess, // handle to the process to terminate
            uint uExitCode  // exit code for the process if it was terminated with success
                          // Note this value will be returned by WaitForSingleObject
        );

    }
}
