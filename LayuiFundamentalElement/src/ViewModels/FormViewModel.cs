/*
 * Placeholder view model with an empty parameterless constructor and no members of its own.
 */
using Layui.Core.Base;
using LayuiFundamentalElement.Views;
using Prism.Commands;
using Prism.Regions;

namespace LayuiFundamentalElement.ViewModels
{
    public class FormViewModel : LayuiViewModelBase
    {
        public FormViewModel()
        {
        }
    }
}
