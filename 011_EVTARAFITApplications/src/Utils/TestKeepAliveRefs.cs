/*
 * Console check of KeepAliveRefs: one Foo owns two Bar references, and instance counts are printed
 * immediately, at about 750 ms and at about 1500 ms.
 */
using System;
using System.Threading;

namespace EVTARA.FIT.Applications.Utils
{
    public class TestKeepAliveRefs
    {
        public static void Test1()
        {
            // Set before the first Add so the purge timer ticks every 1000 ms; the third print
            // therefore comes after at least one tick.
            KeepAliveRefs.PurgeIntervalMS = 1000;
            Foo foo = new Foo("One");
            KeepAliveRefs.Add(foo, new Bar("1"));
            KeepAliveRefs.Add(foo, new Bar("2"));

            Console.WriteLine("Foo count = " + ReferenceCounter.GetCount<Foo>().ToString());
            Console.WriteLine("Bar count = " + ReferenceCounter.GetCount<Bar>().ToString());
            Thread.Sleep(750);

            Console.WriteLine("Foo count = " + ReferenceCounter.GetCount<Foo>().ToString());
            Console.WriteLine("Bar count = " + ReferenceCounter.GetCount<Bar>().ToString());
            Thread.Sleep(750);

            Console.WriteLine("Foo count = " + ReferenceCounter.GetCount<Foo>().ToString());
            Console.WriteLine("Bar count = " + ReferenceCounter.GetCount<Bar>().ToString());
        }
    }
}
