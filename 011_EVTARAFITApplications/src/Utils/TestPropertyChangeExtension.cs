/*
 * Two console routines that try out AddPropertyChangedHandler, with Foo as the event source and a
 * Bar's Handler registered for the "Name" property. Each sets a one-second purge interval, raises
 * several notifications, drops the only local reference to the Bar, sleeps, and prints
 * ReferenceCounter counts. Together with the finalizer messages from Foo and Bar, the output shows
 * which instances are still counted and which are collected as time passes.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Windows;
using EVTARA.FIT.DotNetCommons;

namespace EVTARA.FIT.Applications.Utils
{
    public class TestPropertyChangeExtension
    {
        public static void Test1()
        {
            // One second matches the 1000 ms sleeps below, so each pause spans about one purge
            // period.
            PropertyChangeExtension.PurgeIntervalMS = 1000;

            Foo foo = new Foo("One");
            Bar barInst = new Bar("1");
            foo.AddPropertyChangedHandler(barInst.Handler, "Name");
            // Raises a property the handler was not registered for, then the one it was.
            foo.Notify("Apple");
            foo.Notify("Name");
            Console.WriteLine($"Foo count = {ReferenceCounter.GetCount<Foo>()}");
            Console.WriteLine($"Bar count = {ReferenceCounter.GetCount<Bar>()}");

            Thread.Sleep(1000);
            Console.WriteLine($"Foo count = {ReferenceCounter.GetCount<Foo>()}");
            Thread.Sleep(1000);
            Console.WriteLine($"Foo count = {ReferenceCounter.GetCount<Foo>()}");

            // After this, the Bar is reachable only through whatever the handler registration
            // holds, and the next counts show whether it is still counted.
            barInst = null;
            Thread.Sleep(1000);
            Console.WriteLine($"Bar count = {ReferenceCounter.GetCount<Bar>()}");
            Thread.Sleep(1000);
            Console.WriteLine($"Bar count = {ReferenceCounter.GetCount<Bar>()}");

            // barInst is null here, so both lines print True; they differ only in operand order.
            Console.WriteLine(null == barInst);
            Console.WriteLine(barInst == null);
        }

        public static void Test2()
        {
            PropertyChangeExtension.PurgeIntervalMS = 1000;

            Foo foo = new Foo("One");
            Bar barInst = new Bar("1");
            foo.AddPropertyChangedHandler(barInst.Handler, "Name");
            foo.Notify("Apple");
            foo.Notify("Name");
            foo.Notify("Peach");
            Console.WriteLine($"Foo count = {ReferenceCounter.GetCount<Foo>()}");
            Console.WriteLine($"Bar count = {ReferenceCounter.GetCount<Bar>()}");

            barInst = null;
            Thread.Sleep(1000);
            Console.WriteLine($"Bar count = {ReferenceCounter.GetCount<Bar>()}");
            // Raises "Name" again after the Bar's last local reference is gone, to show what the
            // source does when the handler's owner may have been collected.
            foo.Notify("Name");
            Thread.Sleep(1000);
            Console.WriteLine($"Foo count = {ReferenceCounter.GetCount<Foo>()}");

            Console.WriteLine(null == barInst);
            Console.WriteLine(barInst == null);
        }
    }

    class Foo : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        string name;

        public Foo(string name)
        {
            this.name = name;
            // Counting each instance at construction lets GetCount<Foo> report how many are
            // tracked, while the finalizer prints once the GC collects one.
            ReferenceCounter.AddReference(this);
        }

        ~Foo()
        {
            Console.WriteLine("Foo \"{0}\" disposed", name);
        }

        public void Notify(string propName)
        {
            PropertyChanged?.Invoke(
                this, new PropertyChangedEventArgs(propName));
        }
    }

    class Bar
    {
        string name;

        public Bar(string name)
        {
            this.name = name;
            ReferenceCounter.AddReference(this);
        }
        ~Bar()
        {
            Console.WriteLine("Bar \"{0}\" disposed", name);
        }

        public void Handler(object sender,
            PropertyChangedEventArgs e)
        {
            Console.WriteLine(
                "\"{0}\": On property Changed: \"{1}\"",
                name, e.PropertyName);
        }
    }
}
