/*
 * Replaces the watermark text of both date pickers with the localized please_select string once
 * each picker loads. Each handler finds the picker's DatePickerTextBox with GetChildOfType, then
 * its PART_Watermark template part; any missing piece ends the handler silently.
 */
using Telrerix.Resource;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace LayuiFundamentalElement.Views
{
    /// <summary>
    /// Interaction logic for Panel.xaml
    /// </summary>
    public partial class Panel : UserControl
    {
        public Panel()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs on Loaded because the template parts it looks up exist only after the picker's
        /// template has been applied.
        /// </summary>
        private void LayDatePicker_Loaded(object sender, RoutedEventArgs e)
        {
            var datePicker = sender as DatePicker;
            if (datePicker == null) { return; }

            var dpTextBox = GetChildOfType<DatePickerTextBox>(datePicker);
            if (dpTextBox == null) { return; }

            var watermark = dpTextBox.Template.FindName("PART_Watermark", dpTextBox) as ContentControl;
            if (watermark == null) { return; }

            watermark.Content = MultiLanguage.TryFindResource("please_select");

        }

        /// <summary>
        /// Depth-first search that tests each child before descending into it and returns the first
        /// match of type T, or null for null input or no match.
        /// </summary>
        public static T GetChildOfType<T>(DependencyObject depObj)
            where T : DependencyObject
        {
            if (depObj == null) return null;

            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(depObj); i++)
            {
                var child = VisualTreeHelper.GetChild(depObj, i);

                var result = (child as T) ?? GetChildOfType<T>(child);
                if (result != null) return result;
            }
            return null;
        }

        /// <summary>
        /// Same steps as LayDatePicker_Loaded, wired to the second picker.
        /// </summary>
        private void LayDatePicker_Loaded_1(object sender, RoutedEventArgs e)
        {
            var datePicker = sender as DatePicker;
            if (datePicker == null) { return; }

            var dpTextBox = GetChildOfType<DatePickerTextBox>(datePicker);
            if (dpTextBox == null) { return; }

            var watermark = dpTextBox.Template.FindName("PART_Watermark", dpTextBox) as ContentControl;
            if (watermark == null) { return; }

            watermark.Content = MultiLanguage.TryFindResource("please_select");
        }
    }
}
