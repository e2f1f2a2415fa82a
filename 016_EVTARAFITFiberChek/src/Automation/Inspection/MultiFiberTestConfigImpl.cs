/*
 * Adapts multi-fiber test configurations in both directions between the application workflow
 * interface and the automation interface of the same name. MultiFiberTestConfigImpl gives
 * automation a view of an application configuration and turns its localized labels into plain
 * strings. MultiFiberTestConfigWrapper gives the workflow a view of an automation configuration
 * and wraps its plain labels in LocalizedString. Both forward each call to Source, and as
 * MarshalByRefObject subclasses they can be used by reference across application-domain
 * boundaries.
 */
using System;
using EVTARA.FIT.FiberChek.Application.Workflow;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
    internal class MultiFiberTestConfigImpl : MarshalByRefObject, IMultiFiberTestConfiguration
    {
        public MultiFiberTestConfigImpl(EVTARA.FIT.FiberChek.Application.Workflow.IMultiFiberTestConfiguration source)
        {
            Source = source;
        }

        public EVTARA.FIT.FiberChek.Application.Workflow.IMultiFiberTestConfiguration Source { get; private set; }


        public int? FixedSize
        {
            get { return Source.FixedSize; }
        }

        public string GetTestName(int fiberIndex)
        {
            return Source.GetTestName(fiberIndex);
        }

        public string GetUILabel(int fiberIndex, bool isLive)
        {
            EVTARA.FIT.DotNetCommons.LocalizedString label = Source.GetUILabel(fiberIndex, isLive);
            // A null label stays null instead of becoming text, so callers can tell a missing
            // label from an empty one.
            return (label == null) ? null : label.ToString();
        }
    }

    internal class MultiFiberTestConfigWrapper : MarshalByRefObject, EVTARA.FIT.FiberChek.Application.Workflow.IMultiFiberTestConfiguration
    {
        public MultiFiberTestConfigWrapper(IMultiFiberTestConfiguration source)
        {
            Source = source;
        }

        public IMultiFiberTestConfiguration Source { get; private set; }


        public int? FixedSize
        {
            get { return Source.FixedSize; }
        }

        public string GetTestName(int fiberIndex)
        {
            return Source.GetTestName(fiberIndex);
        }

        public EVTARA.FIT.DotNetCommons.LocalizedString GetUILabel(int fiberIndex, bool isLive)
        {
            // Each call builds a new LocalizedString around the plain label, and nothing is cached
            // between calls.
            return new EVTARA.FIT.DotNetCommons.LocalizedString(Source.GetUILabel(fiberIndex, isLive), true);
        }
    }
}
