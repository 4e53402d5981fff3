/*
 * View model whose single command navigates the Nav_HomeContent region to RecordView; the Prism
 * container goes straight to the base class.
 */
using Layui.Core.Base;
using LayuiFundamentalElement.Views;
using Prism.Commands;
using Prism.Ioc;
using Prism.Regions;

namespace LayuiFundamentalElement.ViewModels
{
    public class PreviewViewModel : LayuiViewModelBase
    {
        public PreviewViewModel(IContainerExtension container) : base(container)
        {
        }

        DelegateCommand _ReturnCommand;
        /// <summary>
        /// The command is created on first read and cached, so every binding gets the same
        /// instance.
        /// </summary>
        public DelegateCommand ReturnCommand =>
            _ReturnCommand ?? (_ReturnCommand = new DelegateCommand(ExecuteReturnCommand));

        void ExecuteReturnCommand()
        {
            Region.RequestNavigate("Nav_HomeContent", "RecordView");
        }
    }
}
