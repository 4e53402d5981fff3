/*
 * Loads listener and interface settings from the configuration store into the page's text box and
 * combo boxes, and writes them back as key/value pairs when either save button is clicked. Each
 * combo box is paired by position with a configuration key, and its selected index is the value
 * that gets stored. Saving also asks MultiLanguage to switch to the chosen language and, when that
 * call returns true, offers to restart the application. The start and stop buttons drive the
 * NgSocket singleton, and only the button that fits its current run state is shown.
 */
using LayuiTemplate.Global;
using Telrerix.Data;
using Telrerix.Data.dao;
using Telrerix.Data.entity;
using Telrerix.Resource;
using Telrerix.Socket;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// SysSet1.xaml 的交互逻辑
    /// </summary>
    public partial class SysSet1 : UserControl
    {
        /// <summary>
        /// Parallel to comboxKeys: the control at position i is loaded from and saved under the key
        /// at the same position, so both arrays must keep the same length and order.
        /// </summary>
        private LayuiTemplate.Controls.LayComboBox[] comboxs;
        private string[] comboxKeys;
        /// <summary>
        /// Parallel to inputKeys in the same way; only loading goes through this pair, because
        /// SaveConfig writes the port key directly.
        /// </summary>
        private LayuiTemplate.Controls.LayTextBox[] inputs;
        private string[] inputKeys;

        /// <summary>
        /// 初始化
        /// </summary>
        public SysSet1()
        {
            InitializeComponent();
            // The order here fixes the pairing with the keys set two lines below; for example
            // sys_language, fourth in this array, maps to "_sys_language_".
            comboxs = new LayuiTemplate.Controls.LayComboBox[] { this.auto_start, this.connect_state, this.repeatable_state, this.sys_language };
            inputs = new LayuiTemplate.Controls.LayTextBox[] { this.lis_port };
            comboxKeys = new string[] { "_lis_auto_start_", "_lis_link_state_", "_lis_repeat_", "_sys_language_" };
            inputKeys = new string[] { "_lis_port_" };
        }

        /// <summary>
        /// 设置按钮可见
        /// </summary>
        private void setButtonVisibility()
        {
            // Exactly one of the two buttons is visible: stop while the listener runs, start
            // otherwise.
            if (NgSocket.getInstance().IsRun)
            {
                this.stop_lis.Visibility = Visibility.Visible;
                this.start_lis.Visibility = Visibility.Collapsed;
            }
            else
            {
                this.stop_lis.Visibility = Visibility.Collapsed;
                this.start_lis.Visibility = Visibility.Visible;
            }
        }


        /// <summary>
        /// //加载下拉选择
        /// </summary>
        /// <param name="ud"></param>
        private void LoadedComboBoxs(ConfigDAO ud)
        {
            if (ud != null)
            {
                for (int i = 0; i < comboxs.Length; i++)
                {
                    // Stored values are index strings, e.g. "2" selects the third item; a missing
                    // key or a value that fails to convert falls back to index 0.
                    Config config = ud.GetConfigByName(comboxKeys[i]);
                    int index = 0;
                    if (config != null)
                    {
                        try
                        {
                            index = Convert.ToInt32(config.Value);
                        }
                        catch
                        {
                            index = 0;
                        }
                    }

                    comboxs[i].SelectedIndex = index;
                }
            }
        }

        /// <summary>
        /// 加载输入框内容
        /// </summary>
        private void LoadedTextBox(ConfigDAO ud)
        {
            if (ud != null)
            {
                for (int i = 0; i < inputs.Length; i++)
                {
                    Config config = ud.GetConfigByName(inputKeys[i]);
                    string val = "";
                    if (config != null)
                    {
                        val = config.Value;
                    }

                    // An empty or missing value leaves whatever text the box already holds.
                    if (!string.IsNullOrEmpty(val))
                    {
                        inputs[i].Text = val;
                    }
                }
            }
        }


        /// <summary>
        /// 窗口加载
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void SysSet1_Loaded(object sender, RoutedEventArgs e)
        {
            // Any exception, including a failed DAO lookup, is swallowed and the steps after the
            // failing one are skipped, so the page still shows and the start/stop buttons keep the
            // visibility set in markup.
            try
            {
                ConfigDAO ud = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));

                LoadedTextBox(ud);//加载输入框内容

                LoadedComboBoxs(ud);//加载下拉选择

                setButtonVisibility();//设置按钮可见
            }
            catch
            {
            }
        }


        /// <summary>
        /// 确定
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayButton_Click(object sender, RoutedEventArgs e)
        {
            SaveConfig();
        }

        /// <summary>
        /// 应用
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayButton_Click_1(object sender, RoutedEventArgs e)
        {
            SaveConfig();
        }

        /// <summary>
        /// 保存到数据库中
        /// </summary>
        private void SaveConfig()
        {
            // Builds one Config per setting: the port text as entered, then each combo box's
            // selected index as a string, e.g. index 1 is saved as "1".
            List<Config> configs = new List<Config>();
            ConfigDAO ud = (ConfigDAO)DataHelp.getInstance().getDAO(typeof(ConfigDAO));
            if (ud != null)
            {
                Config config1 = new Config
                {
                    Key = "_lis_port_",
                    Value = this.lis_port.Text
                };

                configs.Add(config1);


                for (int i = 0; i < comboxs.Length; i++)
                {
                    Config config = new Config
                    {
                        Key = comboxKeys[i],
                        Value = comboxs[i].SelectedIndex.ToString()
                    };
                    configs.Add(config);
                }

                // The success notice appears only when saveOrUpdate returns true; the language
                // step below runs whether or not the save succeeded.
                if (ud.saveOrUpdate(configs))
                {
                    LayDialogParameter param = new LayDialogParameter();

                    param.Add("Title", MultiLanguage.TryFindResource("notice"));//通知
                    param.Add("Message", MultiLanguage.TryFindResource("save_success"));//保存成功
                    param.Add("IsShowCancel", false);

                    LayDialog.ShowDialog("DialogMessageView", param);
                }

                // The selected index of sys_language picks the entry in MultiLanguage.Languages,
                // so the combo items must follow that list's order; a true return leads to the
                // restart prompt.
                if(MultiLanguage.SwitchLanguage(MultiLanguage.Languages[this.sys_language.SelectedIndex], false))
                {
                    LayDialogParameter param = new LayDialogParameter();

                    param.Add("Title", MultiLanguage.TryFindResource("notice"));//通知
                    param.Add("Message", MultiLanguage.TryFindResource("str099"));//保存成功,重启系统设置才可生效，是否重现启动?
                    param.Add("IsShowCancel", true);

                    LayDialog.ShowDialog("DialogMessageView", param, async rest =>
                    {
                        if(rest.Result == LayuiTemplate.Enum.ButtonResult.Confirm)
                        {
                            // A new instance is launched from the entry assembly's location first,
                            // because Shutdown ends this process.
                            System.Diagnostics.Process.Start(Application.ResourceAssembly.Location);
                            Application.Current.Shutdown();
                        }
                    });
                }
            }
        }


        

        /// <summary>
        /// 启动服务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayButton_Click_2(object sender, RoutedEventArgs e)
        {
            // The buttons are refreshed from IsRun after the call, so if the listener did not
            // start, the start button stays visible.
            NgSocket.getInstance().start();
            setButtonVisibility();
        }

        /// <summary>
        /// 停止服务
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void LayButton_Click_3(object sender, RoutedEventArgs e)
        {
            NgSocket.getInstance().stop();
            setButtonVisibility();
        }
    }
}
