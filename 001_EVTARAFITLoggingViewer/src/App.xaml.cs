/*
 * Starts the WPF application by storing an optional single command-line file path, trying to
 * register the .fclog extension with this program, and then opening the main window. Unhandled
 * dispatcher exceptions are caught and shown in a message box instead of ending the process. The
 * private Test methods compile and evaluate sample expressions with Flee and the query builder
 * classes, printing results to the console.
 */
using System;
using System.Windows;
using EVTARA.FIT.DotNetCommons;
using log4net.Core;
using log4net.Config;
using System.Diagnostics;
using System.Windows.Interop;

namespace EVTARA.FIT.Logging.Viewer {
    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application {
        /// <summary>
        /// Set in app_Startup before MainWindow is constructed, so its value is in place when the
        /// window is created; it stays null unless exactly one argument is given.
        /// </summary>
        internal static string CmdLineOpenFile = null;

        private void app_Startup(object sender, StartupEventArgs e) {
            // Only a lone argument counts as a file path; with zero or two arguments nothing is
            // stored.
            if (e.Args.Length == 1) { CmdLineOpenFile = e.Args[0]; }
            // The association result is only written to the console; a failure does not stop
            // startup.
            if (MiscUtils.TryAssociateAppWithExtension(".fclog", "FCProLogFile", "FiberChekPRO Log File")) {
                Console.WriteLine(">>> Associate extension succeeded.");
            }
            else {
                Console.WriteLine(">>> Associate extension failed");
            }

            MainWindow myMainWindow = new MainWindow();
            myMainWindow.Show();
        }

        private void Test1() {
            int i = 32;
            var context = new Flee.PublicTypes.ExpressionContext();
            context.Variables.Add("i", i);
            context.Imports.AddType(typeof(QueryBuilder));
            // Flee uses a single "=" for equality here; with i set to 32 the comparison evaluates
            // to True.
            var expression = context.CompileDynamic("i.ToString() = \"32\"");

            // Evaluate the expression
            var result = (bool)expression.Evaluate();

            Console.WriteLine(result);

            expression = context.CompileDynamic(@"not Matches(i, ""2*"")");

            // Evaluate the expression
            result = (bool)expression.Evaluate();

            Console.WriteLine(result);
        }

        private void Test1A() {
            string s = "Hello";
            var context = new Flee.PublicTypes.ExpressionContext();
            context.Imports.ImportBuiltinTypes();
            context.Variables.Add("s", s);
            var expression = context.CompileDynamic("s.GetType().Name.Length");
            Console.WriteLine(expression.Evaluate());
        }

        private void Test1B() {
            var context = new Flee.PublicTypes.ExpressionContext();
            context.Imports.AddType(typeof(log4net.Core.Level));
            var expression = context.CompileDynamic("debug > trace");
            Console.WriteLine(expression.Evaluate());
        }

        private void Test2() {
            Console.WriteLine(QueryBuilder.ReplaceOperators(QueryBuilder.ReplaceEqualsWithMatch(QueryBuilder.PrependProperties(@"Level == ""debug"" && !(MessageObject != ""*app.()"" || LoggerName == ""method.*"")", "e", typeof(LoggingEvent)))));
        }

        private void Test3() {
            Console.WriteLine(LoggingEventQueryBuilder.TransformQueryString(@"Level == ""debug"" && !(Message != ""*app.()"" || Type == ""method.*"")"));
        }

        private void Test4() {
            LoggingEvent evt1 = new LoggingEvent(new LoggingEventData { Level = Level.Debug, Message = "Hello" });
            // The same query is run against a Debug event and then a Trace event, and each result
            // is printed.
            LoggingEventQuery query1 = new LoggingEventQuery("Level < Debug");
            Console.WriteLine(query1.Matches(evt1));
            Console.WriteLine(query1.Matches(new LoggingEvent(new LoggingEventData { Level = Level.Trace, Message = "World" })));
        }

        private void app_DispatcherUnhandledException(object sender, System.Windows.Threading.DispatcherUnhandledExceptionEventArgs e) {
            // Marking the exception handled keeps the application running after the message box
            // closes.
            e.Handled = true;
            // Exceptions raised through reflection arrive wrapped, so the inner exception is shown
            // because it holds the underlying error.
            if ((e.Exception is System.Reflection.TargetInvocationException) && e.Exception.InnerException != null) {
                MessageBox.Show(e.Exception.InnerException.ToString());
            }
            else {
                MessageBox.Show(e.Exception.ToString());
            }
        }

        private void app_Exit(object sender, ExitEventArgs e) {

        }
    }
}
