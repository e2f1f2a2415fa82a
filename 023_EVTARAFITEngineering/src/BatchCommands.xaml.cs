/*
 * A WPF window that reads a text file of device commands line by line and sends them to the
 * connected device, collecting the device's notifications and text messages, stamped with the
 * local time, into a log file under the Logs folder. The run button names the log file and queues
 * RunCommands on the thread pool; RunCommands hooks the device events, queues _runTest on a second
 * pool thread, and spins on the static TestRunning flag until _runTest, a send failure or the stop
 * button clears it, then unhooks and writes the collected lines. Lines starting with "_" are
 * scripted steps (RESET, SLEEP, AUTOFOCUS), lines starting with "#" or "//" are not sent, and all
 * other lines go to the device as written. Model must be set before a run, since the device comes
 * from it.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.IO;
using System.Threading;
using EVTARA.FIT.SmartClassFiber;
using System.Diagnostics;
using EVTARA.FIT.Logging;

namespace EVTARA.FIT.Engineering
{
    /// <summary>
    /// Interaction logic for BatchCommands.xaml
    /// </summary>
    public partial class BatchCommands : Window
    {
        private FITCommTest _model;
        private SCFGenericDevice2 _device;
               
        private FileInfo _commandFile;
        private FileInfo _logFile;
        private DirectoryInfo _logDirectory;
        private DirectoryInfo _commandDirectory;
        private List<String> logFile = new List<string>(); 
        
        public BatchCommands(MainWindow parent)
        {
            this.InitializeComponent();
            
            // getting the current working directory to put the log files in
            _logDirectory = new DirectoryInfo(Directory.GetCurrentDirectory().ToString() + "\\Logs\\");

            // creating a log directory if it is not present
            if (!Directory.Exists(_logDirectory.ToString() + "\\Images\\"))
            {
                // CreateDirectory builds every missing parent, so creating Logs\Images also
                // creates Logs; only the Images subfolder is checked.
                Directory.CreateDirectory(_logDirectory.ToString() + "\\Images\\");
            }

            // The same "Command Files" path under the current directory is the file dialog's
            // starting folder.
            _commandDirectory = new DirectoryInfo(Directory.GetCurrentDirectory().ToString() + "\\Command Files\\");

            if (!Directory.Exists(_commandDirectory.ToString()))
            {
                Directory.CreateDirectory(_commandDirectory.ToString());
            }

        }

        public FITCommTest Model
        {
            get { return _model; }
            set
            {
                // Device is taken from the model only when a non-null model is assigned; setting
                // Model to null leaves the previous Device in place.
                if (_model != value)
                {
                    _model = value;
                    if (_model != null)
                    {
                        Device = _model.Device;
                    }                   
                }
            }
        }

        public SCFGenericDevice2 Device
        {
            get { return _device; }
            private set
            {
                if (_device != value)
                {
                    _device = value;
                }
            }
        }
        /// <summary>
        /// Returns true for every input, so the format check in the run button never stops a run.
        /// </summary>
        private bool checkTextFileFormat(string FileToCheck)
        {
            return true;
        }
        /// <summary>Executes the commands stored in a text file.
        /// </summary>
        /// <param name="commandFileName">The text file containing the desired commands.</param>
        private void RunCommands(string commandFileName)
        {
            FITCommTest.Logger.Debug("Starting Test:" + commandFileName.ToString());
            
            // With no device the run ends here, before any event is hooked or any log file
            // written.
            if (_device == null)
            {
                MessageBox.Show("No device connected.");
                return;
            }

            // TestRunning is set before _runTest is queued so the wait loop below cannot see false
            // before the worker starts.
            TestRunning = true;
            _device.Notification += handleNotificationMessage;
            _device.TextMessage += handleNotificationMessage;
            ThreadPool.QueueUserWorkItem(o => _runTest(commandFileName));
            // This pool thread spins until TestRunning goes false, set by _runTest at its end, by
            // any failed send, or by the stop button.
            do{}while (TestRunning);
            // The handlers stay attached two more seconds, so messages arriving just after the
            // last command are still logged.
            System.Threading.Thread.Sleep(2000);                                                
            _device.Notification -= handleNotificationMessage;
            _device.TextMessage -= handleNotificationMessage;                       

            if (testingThread != null)
            {
                testingThread.Abort();
            }

            // The whole log is written at once, only after the run ends, to the file named by the
            // run button.
            System.IO.File.WriteAllLines(_logFile.ToString(), logFile.ToArray());            
        }

        /// <summary>
        /// Both the Notification and TextMessage events route here; each message gets a local-time
        /// prefix and is appended to the in-memory list.
        /// </summary>
        private void handleNotificationMessage(object sender, NotificationEventArgs e)
        {
            if (logFile != null)
            {
                logFile.Add(DateTime.Now.ToString() + " - " + e.Msg);
            }
        }

        /// <summary>
        /// Being static, the flag is shared by every BatchCommands window: while one runs a test,
        /// the run button in any other refuses to start.
        /// </summary>
        private static bool TestRunning = false;
        Thread testingThread;
        /// <summary>
        /// Runs on a pool thread: it records its own thread for aborting, starts a fresh log list,
        /// echoes a start marker, handles each line, then echoes an end marker. Any failed send
        /// logs "Communication Lost with Device", clears TestRunning and aborts this thread.
        /// </summary>
        private void _runTest(string fileDirectory)
        {            
            testingThread = Thread.CurrentThread;
            logFile = new List<string>();
            StreamReader file;
            // For example "C:\Cmds\test1.txt" gives "test1.txt"; with no backslash LastIndexOf
            // returns -1 and the whole string is kept.
            string cmdFileName = fileDirectory.Substring(fileDirectory.LastIndexOf("\\") + 1);
            try
            {
                // The name goes out inside a quoted echo, e.g. ECH "START test1.txt".
                _device.Send(String.Format("ECH \"START {0}\"", cmdFileName));
            }
            catch
            {
                logFile.Add(String.Format("{0} - Communication Lost with Device", DateTime.Now.ToString()));
                TestRunning = false;
                testingThread.Abort();
            }
            string path = fileDirectory;
            // If the file does not exist, nothing is sent and no end marker goes out; the run just
            // clears TestRunning after 20 ms.
            if (File.Exists(path))
            {                
                file = new StreamReader(path);
                string line;
                while ((line = file.ReadLine()) != null)
                {            
                    //is it a new line?
                    line = line.Replace(Environment.NewLine, "\r");
                    // ReadLine strips the line break, so each line is given one "\r" terminator
                    // here, which is what the device receives.
                    if (!line.EndsWith("\r")) { line += "\r"; }

                    // A "#" line only has its # signs removed and is trimmed; it is never sent,
                    // but still costs the 200 ms gap below.
                    if (line.StartsWith("#"))
                    {
                        line = line.Replace("#", string.Empty);
                        line = line.Trim();
                    }
                    else if (!line.StartsWith("_"))
                    {
                        // "//" lines are skipped; any other line, even a blank one sent as a bare
                        // "\r", goes to the device unchanged.
                        if (!line.StartsWith("//"))
                        {
                            try
                            {
                                _device.Send(line);
                            }
                            catch
                            {
                                logFile.Add(String.Format("{0} - Communication Lost with Device", DateTime.Now.ToString()));
                                TestRunning = false;
                                testingThread.Abort();
                            }
                        }
                    }
                    else
                    {
                       
                        // A step such as "_SLEEP(500)\r" becomes "SLEEP(500" here and splits into
                        // "SLEEP" and "500"; a step without parentheses keeps its "\r" in
                        // tokens[0], so "_RESET" matches no case and must be written "_RESET()".
                        line = line.Replace(")\r", string.Empty);
                        line = line.TrimStart(new char[] {'_'});
                        //break the line up
                        string[] tokens = line.Split(new char[]{'('});

                        // Arguments split on commas; "_SLEEP()" yields one empty argument. Names
                        // are matched case-insensitively and unknown names do nothing.
                        string[] args = tokens.Length > 1 ? tokens[1].Split(new char[] { ',' }) : new string[] { string.Empty };
                        
                        switch (tokens[0].ToUpper())
                        {
                            case "RESET":
                                try
                                {
                                    _device.Send("RST");
                                }
                                catch
                                {
                                    logFile.Add(String.Format("{0} - Communication Lost with Device", DateTime.Now.ToString()));
                                    TestRunning = false;
                                    testingThread.Abort();
                                }
                                break;
                            case "SLEEP":
                                // SLEEP spins without sleeping until the time passes, so
                                // "_SLEEP(500)" holds about 500 ms plus the 200 ms gap; two or
                                // more arguments or a non-integer log "Expected 1 argument.".
                                int sleepMs;
                                if (args.Length == 1 && int.TryParse(args[0].Trim(), out sleepMs))
                                {
                                    DateTime currTime = DateTime.Now;
                                    DateTime endTime = currTime.AddMilliseconds(sleepMs);

                                    while (DateTime.Now.CompareTo(endTime) <= 0)
                                    {
                                    }
                                }else
                                {
                                    logFile.Add("Expected 1 argument.");
                                }
                                break;
                            case "AUTOFOCUS":
                                DateTime tempTime;
                                // zPos stays 0 when the argument is missing or not an integer, so
                                // "_AUTOFOCUS(abc)" sends "AUTOFOCUS TST 0".
                                int zPos = 0;
                                if (args.Length == 1 && args[0] != string.Empty)
                                {
                                    int.TryParse(args[0].Trim(), out zPos);
                                }
                                try
                                {                                    
                                    _device.Send("AUTOFOCUS TST " + zPos);
                                }
                                catch
                                {
                                    logFile.Add(String.Format("{0} - Communication Lost with Device", DateTime.Now.ToString()));
                                    TestRunning = false;
                                    testingThread.Abort();
                                }
                                // Each of the two sends waits 30 s in 50 ms sleeps, so one
                                // AUTOFOCUS step takes at least 60 s.
                                tempTime = DateTime.Now.AddSeconds(30);
                                while (DateTime.Now.CompareTo(tempTime) <= 0)
                                {
                                    System.Threading.Thread.Sleep(50);
                                }
                                try
                                {
                                    _device.Send("FOCUS");
                                }
                                catch
                                {
                                    logFile.Add(String.Format("{0} - Communication Lost with Device", DateTime.Now.ToString()));
                                    TestRunning = false;
                                    testingThread.Abort();
                                }
                                tempTime = DateTime.Now.AddSeconds(30);
                                while (DateTime.Now.CompareTo(tempTime) <= 0)
                                {
                                    System.Threading.Thread.Sleep(50);
                                }
                                break;
                        }
                    }
                    
                    // After every line, of any kind, the worker spins for 200 ms before reading
                    // the next.
                    DateTime curDate = DateTime.Now;
                    DateTime nextDate = curDate.AddMilliseconds(200);
                    do
                    {
                        curDate = DateTime.Now;
                    }
                    while(curDate.CompareTo(nextDate) <= 0);
                }
                file.Close();
                try
                {
                    _device.Send(String.Format("ECH \"ENDTEST {0}\"", cmdFileName));
                }
                catch
                {
                    logFile.Add(String.Format("{0} - Communication Lost with Device", DateTime.Now.ToString()));
                    TestRunning = false;
                    testingThread.Abort();
                }
                // A null device on the model at this point adds a lost-connection line to the log.
                if (Model.Device == null)
                {
                    logFile.Add("LOST CONNECTION TO DEVICE!");
                }
            }
            // testingThread is cleared before TestRunning, so after a normal finish RunCommands
            // finds no thread to abort once released.
            Thread.Sleep(20);
            testingThread = null;
            TestRunning = false;
        }

        /// <summary>
        /// The chosen file is kept in _commandFile and only its name is shown; on cancel FileName
        /// is empty, FileInfo throws on the empty path and the catch keeps the previous choice.
        /// </summary>
        void _batchFileTxtBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog openFileDialog1 = new System.Windows.Forms.OpenFileDialog();
            openFileDialog1.InitialDirectory = Directory.GetCurrentDirectory().ToString() + "\\Command Files\\";
            openFileDialog1.Filter = "txt files (*.txt)|*.txt|All files (*.*)|*.*";
            openFileDialog1.FilterIndex = 1;
            openFileDialog1.RestoreDirectory = true;
            openFileDialog1.ShowDialog();
            try
            {
                _commandFile = new System.IO.FileInfo(openFileDialog1.FileName);
                batchFileTxtBox.Text = openFileDialog1.SafeFileName;
            }
            catch
            {

            }
        }

        void _logFileTxtBox_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // Passing a folder path to Process.Start opens it in the shell.
            Process.Start(_logDirectory.ToString());
        }

        /// <summary>
        /// Releasing TestRunning lets RunCommands leave its wait loop, unhook the events and write
        /// the log including the abort line.
        /// </summary>
        void _stopCommandsButton_Click(object sender, RoutedEventArgs e)
        {
            if (testingThread != null)
            {
                testingThread.Abort();
            }
            logFile.Add("TEST ABORTED BY USER!");            
            TestRunning = false;            
        }

        void _runCommandsButton_Click(object sender, RoutedEventArgs e)
        {
            // The static flag makes this refuse while any window's test is running.
            if (TestRunning)
            {
                MessageBox.Show("Test is running!  \r Cannot stop test");
                return;
            }

            // The name carries month, day, two-digit year, unpadded 24-hour hour, minutes and
            // seconds separated by spaces, so runs started a second apart get separate files.
            _logFile = new FileInfo(_logDirectory.FullName + "logfile-" + DateTime.Now.ToString("MM dd yy H mm ss") + ".txt");
            logFileTxtBox.Text = _logFile.ToString();
            try
            {
                // Only the displayed name is checked for ".txt"; if _commandFile is still null the
                // call below throws and the catch returns silently.
                if (!batchFileTxtBox.Text.EndsWith(".txt"))
                {
                    MessageBox.Show("No Text File Chosen.");
                    return;
                }
                else
                {
                    if (!checkTextFileFormat(_commandFile.ToString()))
                    {
                        return;
                    }
                }
            }
            catch
            {
                return;
            }
            // RunCommands blocks until the test ends, so it goes to a pool thread instead of the
            // UI thread.
            ThreadPool.QueueUserWorkItem(o => RunCommands(_commandFile.ToString()));   
        }
    }
    
}
