/*
 * Tests that a wrapper collection keeps its Target list of wrappers in step with an observable
 * Source in both directions. Edits to a wrapper's Item, and adds and removals on Target, are
 * written back to Source. Items added to Source get wrappers in Target.
 */
using System;
using System.Collections.ObjectModel;
using EVTARA.FIT.DotNetCommons.Collections;
using Xunit;

namespace EVTARA.FIT.DotNetCommons.Tests
{
    public class CollectionBinderTests
    {
        class Wrapper : IWrapper<int>
        {
            int _item;
            public Wrapper(int item) { _item = item; }
            public event EventHandler ItemChanged;
            public int Item
            {
                get { return _item; }
                // Raising ItemChanged is what lets the collection see the edit and write it back
                // to Source.
                set { _item = value; if (ItemChanged != null) ItemChanged(this, EventArgs.Empty); }
            }
        }

        [Fact]
        public void WrapperCollection_WritesWrapperEditsAddsAndRemovesBackToSource()
        {
            var source = new ObservableCollection<int> { 850, 1310 };
            var wrappers = new WrapperCollection<int>(i => new Wrapper(i)) { Source = source };
            IWrapper<int> first = wrappers.Target[0];

            first.Item = 1300;
            wrappers.Target.Add(new Wrapper(1550));
            wrappers.Target.RemoveAt(1);
            source.Add(1625);

            // Trace: 850 becomes 1300, adding 1550 gives 1300, 1310, 1550, removing index 1 drops
            // 1310, and the source then gains 1625.
            Assert.Equal(new[] { 1300, 1550, 1625 }, source);
            // The edited wrapper stays the same object; it is not rebuilt after the source
            // changes.
            Assert.Same(first, wrappers.Target[0]);
            Assert.Equal(1625, wrappers.Target[2].Item);
        }
    }
}
