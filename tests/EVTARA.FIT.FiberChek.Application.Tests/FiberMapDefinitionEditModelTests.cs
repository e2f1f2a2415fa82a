/*
 * Checks that setting RowCount on a FiberMapDefinitionEditModel built with 3 and 2 changes the
 * count, resizes RowLabels to match and raises PropertyChanged naming RowCount.
 */
using System.Collections.Generic;
using EVTARA.FIT.FiberChek.Application.Jobs;
using Xunit;

namespace EVTARA.FIT.FiberChek.Application.Tests
{
    /// <summary>
    /// The edit model behind the job editor's fiber map size boxes.
    /// </summary>
    public class FiberMapDefinitionEditModelTests
    {
        [Fact]
        public void SettingRowCountResizesAndNotifies()
        {
            var model = new FiberMapDefinitionEditModel(3, 2);
            var changed = new List<string>();
            // Every raised property name is kept, so other notifications may appear alongside
            // RowCount.
            model.PropertyChanged += (s, e) => changed.Add(e.PropertyName);

            model.RowCount = 4;

            Assert.Equal(4, model.RowCount);
            Assert.Equal(4, model.RowLabels.Length);
            Assert.Contains("RowCount", changed);
        }
    }
}
