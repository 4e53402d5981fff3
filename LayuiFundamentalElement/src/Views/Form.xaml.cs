/*
 * Code-behind for a control whose only job is to load its markup, an empty grid.
 */
using System.Windows.Controls;
namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// Interaction logic for Form.xaml
    /// </summary>
    public partial class Form : UserControl
    {
        public Form()
        {
            InitializeComponent();
        }
    }
}
