/*
 * Finds a target .NET process, either from a numeric -pid plus non-blank -file, or else by looking
 * up a fixed process name, and attaches to it with ClrMD. It writes every managed thread's call
 * stack, as method signatures, to a text file. Any failure is printed and sets the exit code to
 * -1.
 */
using System;
using System.Reflection;
using System.Threading;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.Diagnostics.Runtime;
using System.Diagnostics;

using CommandLineParser;

namespace CLRUtils {
    class Program {
        static void Main(string[] args) {
            // This handler must be registered before ClrMD types are needed; those types are only
            // used inside PrintStackTrace, so they load when that method first runs.
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomain_AssemblyResolve;

            try {
                // reparseSpaces is false and ignoreCase is true, so "-stackTrace", "-pid" and
                // "-file" match in any letter case.
                CommandLineArgs cargs = CommandLineArgs.Parse(args, false, true);

                if (cargs.HasOption("stackTrace")) {
                    string pidStr = cargs.GetOptionArg("pid");
                    string file = cargs.GetOptionArg("file");

                    int pid;
                    // Both a parsable pid and a non-blank file are needed; if only one is given,
                    // it is ignored and the name lookup runs instead.
                    if (int.TryParse(pidStr, out pid) && !String.IsNullOrWhiteSpace(file))
                    {
                        PrintStackTrace(pid, file);
                    }
                    else // try to find FP process
                    {
                        // If several processes share the name, the first one returned is used; if
                        // none is found, nothing is written and the exit code stays 0.
                        Process fpProcess = Process.GetProcessesByName("FiberChekPRO").FirstOrDefault();
                        if (fpProcess != null) {
                            pid = fpProcess.Id;
                            file = Path.Combine(
                                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                                "FiberChekPRO",
                                "stackTrace_" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".txt");

                            PrintStackTrace(pid, file);
                        }
                    }
                }
            } catch (Exception ex) {
                Console.WriteLine(ex);
                Environment.ExitCode = -1;
            }
            Thread.Sleep(500);
        }

        private static void PrintStackTrace(int pid, string filePath)
        {
            List<string> strList = new List<string>();
            // Attaching waits at most 5000 ms and uses passive mode, so the target is not
            // suspended.
            using (DataTarget dataTarget = DataTarget.AttachToProcess(pid, 5000, AttachFlag.Passive)) {
                // Only the first CLR loaded in the target is inspected; a process with no CLR
                // fails here and the exception reaches Main.
                // ClrMD 1.1: the ClrInfo locates the matching DAC itself.
                ClrRuntime runtime = dataTarget.ClrVersions[0].CreateRuntime();
                foreach (ClrThread thread in runtime.Threads) {
                    IList<ClrStackFrame> stackFrames = thread.StackTrace;
                    // Threads with no frames get no header at all.
                    if (stackFrames.Count > 0) {
                        strList.Add(string.Format("Thread {0}:", thread.ManagedThreadId));

                        foreach (ClrStackFrame item in stackFrames) {
                            // Frames without a resolved managed method are dropped.
                            if (item.Method != null) {
                                strList.Add("    " + item.Method.GetFullSignature());
                            }
                        }

                        strList.Add("");
                    }
                }
            }

            // An existing file at this path is overwritten.
            File.WriteAllLines(filePath, strList);
            Console.WriteLine("Successfully wrote stack traces to file " + filePath);
        }

        private static void RunCLR40(int pid, string filePath) {
            Process clrUtils_40 = Process.Start("CLRUtils_40.exe", String.Format("-stackTrace -pid {0} -file \"{1}\"", pid, filePath));
            // The exit code is copied only if the child process exits within 5 seconds.
            if (clrUtils_40.WaitForExit(5000)) {
                Environment.ExitCode = clrUtils_40.ExitCode;
            }
        }

        private static Assembly CurrentDomain_AssemblyResolve(object sender, ResolveEventArgs args) {
			// Any assembly name starting with this prefix is redirected to the CLR40 build in the
			// working directory. Returning null lets other names fail normally.
			if (args.Name.StartsWith("Microsoft.Diagnostics.Runtime")) {
                return Assembly.LoadFrom(Path.Combine(Environment.CurrentDirectory, "Microsoft.Diagnostics.Runtime.CLR40.dll"));
            }
			return null;
		}
    }
}
