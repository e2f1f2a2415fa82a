/*
 * Typed shortcuts over IViewRegistry, plus a region-name lookup that walks the registry chain
 * through Parent.
 */
using System;
using System.Collections;

namespace EVTARA.FIT.Applications
{
    public static class ViewRegisteryExtensions
    {
        public static void RegisterViewType<TView, TModel>(this IViewRegistry viewReg)
        {
            viewReg.RegisterViewType(typeof(TView), typeof(TModel));
        }

        public static IEnumerable ResolveViews(this IViewRegistry viewReg, object model)
        {
            // Uses the model's runtime type, so a null model throws NullReferenceException.
            return viewReg.ResolveViews(model.GetType());
        }

        public static void RegisterViewRegion<TView>(this IViewRegistry viewReg, string regionName)
        {
            viewReg.RegisterViewRegion(typeof(TView), regionName);
        }

        public static string GetRegionName(this IViewRegistry viewReg, object view)
        {
            Type viewType = view.GetType();
            // The nearest registry with a non-null name for the exact view type wins. If the child
            // has none, the parent maps the view and the grandparent maps it differently, the
            // parent's name is returned. The result is null when no registry maps the view.
            for (IViewRegistry registry = viewReg; registry != null; registry = registry.Parent)
            {
                string regionName;
                if (registry.ViewToRegionNames.TryGetValue(viewType, out regionName) && regionName != null)
                    return regionName;
            }
            return null;
        }
    }
}
