/*
 * Describes a view by its name, panel layout, real-time flag and MaxLoad value. IViewManager2 and
 * IViewManager3 list these records through ViewsDescription.
 */
using System.Runtime.InteropServices;

namespace Domination
{
    [ComVisible(true), Guid("437B58AE-E696-477a-B10B-076D697B9EAA")]
    public struct ViewType
    {
        public string Name;
        public VideoPanelType VideoPanelConfiguration;
        public bool RealTime;
        public int MaxLoad;
    }
}
