/*
 * Registers this module's views with the Prism container so that region navigation can find each
 * one by the string key given here. The module does nothing when it is initialized.
 */
using Prism.Ioc;
using Prism.Modularity;

namespace LayuiFundamentalElement
{
    public class LayuiFundamentalElementModule:IModule
    {
        public void OnInitialized(IContainerProvider containerProvider)
        {
            
        }

        public void RegisterTypes(IContainerRegistry containerRegistry)
        {
            // A navigation request must use exactly one of these keys. Page_Preview maps to the
            // report preview screen.
            containerRegistry.RegisterForNavigation<Views.Form>("Page_FormView");
            containerRegistry.RegisterForNavigation<Views.Menu>("Menu");
            containerRegistry.RegisterForNavigation<Views.TransitionControl>("TransitionControlView");
            containerRegistry.RegisterForNavigation<Views.Panel>("PanelView");
            containerRegistry.RegisterForNavigation<Views.Timeline>("Timeline");
            containerRegistry.RegisterForNavigation<Views.TreeView>("TreeView");
            containerRegistry.RegisterForNavigation<Views.Preview>("Page_Preview");
            containerRegistry.RegisterForNavigation<Views.RecordView>("RecordView");
        }
    }
}
