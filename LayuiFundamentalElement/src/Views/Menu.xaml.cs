/*
 * Fills the port box and address list when the control loads, reading the running state, port and
 * Monitor list from the shared NgSocket instance. When the socket is not running, both controls
 * show the same localized str088 text instead.
 */
using LayuiTemplate.Controls;
using Telrerix.Resource;
using Telrerix.Socket;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// Interaction logic for Menu.xaml
    /// </summary>
    public partial class Menu : UserControl
    {
        public Menu()
        {
            InitializeComponent();
        }

        private void Menu_Loaded(object sender, RoutedEventArgs e)
        {
            if (NgSocket.getInstance().IsRun)
            {
                lis_port.Text = NgSocket.getInstance().Port.ToString();
                List<string> list = NgSocket.getInstance().Monitor;
                // With an empty Monitor list the address combo keeps its existing items untouched.
                if (list.Count > 0)
                {
                    lis_address.Items.Clear();
                    foreach (string s in list)
                    {
                        lis_address.Items.Add(s);
                    }
                    // Selects the first address so the combo does not open blank.
                    lis_address.SelectedIndex = 0;
                }
            }
            else
            {
                string s = MultiLanguage.TryFindResource("str088");
                lis_port.Text = s;
                lis_address.Items.Clear();
                lis_address.Items.Add(s);
                lis_address.SelectedIndex = 0;
            }
        }
    }
}
