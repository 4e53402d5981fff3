/*
 * Empty placeholder view; its code-behind only loads the XAML.
 */
using System.Windows;
using System.Windows.Controls;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// TreeView.xaml 的交互逻辑
    /// </summary>
    public partial class TreeView : UserControl
    {
        public TreeView()
        {
            InitializeComponent();
        }
    }
}
