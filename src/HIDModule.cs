/*
 * Prism module that, when the module loader calls Initialize, resolves the region manager and a
 * HidView from the Unity container and adds the view to the shell's WorkspaceRegion.
 */
using System.Windows.Automation;
using Microsoft.Practices.Composite.Modularity;
using Microsoft.Practices.Composite.Regions;
using Unity;
using Win7UI.Infrastructure;
using System.Windows;

namespace Prism.Modules.Hid
{
    [Module(ModuleName = "HidModule")]
    public class HIDModule : IModule
    {
        private IUnityContainer m_Container = null;
        /// <summary>
        /// Name under which the view is added to the region, so the region can find it by that
        /// name.
        /// </summary>
        private readonly string viewName = "HidView";

        public HIDModule(IUnityContainer container)
        {
            this.m_Container = container;
        }

        /// <summary>
        /// Initializes the module: adds its view to the shell's workspace region.
        /// </summary>
        public void Initialize()
        {
            Logging.Info("Initialize HIDModule.");

            IRegionManager regionManager = m_Container.Resolve<IRegionManager>();
            HidView view = m_Container.Resolve<HidView>();
            regionManager.Regions["WorkspaceRegion"].Add(view, this.viewName);

            Logging.Info("HIDModule initialized.");
        }
    }
}
