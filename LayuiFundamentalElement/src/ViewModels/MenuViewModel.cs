/*
 * Placeholder view model that only passes the Prism container to the LayuiViewModelBase
 * constructor.
 */
using Layui.Core.Base;
using LayuiFundamentalElement.Views;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;

namespace LayuiFundamentalElement.ViewModels
{
    public class MenuViewModel : LayuiViewModelBase
    {
        public MenuViewModel(IContainerExtension container) : base(container)
        {
        }
    }
}
