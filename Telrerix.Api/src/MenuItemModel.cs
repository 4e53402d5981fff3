/*
 * Bindable menu entry for Prism view models. Each setter stores its value and raises
 * PropertyChanged with the property name so bound views refresh. Data nests child entries, which
 * makes the items a tree.
 */
using Prism.Mvvm;
using System.Collections.ObjectModel;

namespace Telrerix.Api
{
    public class MenuItemModel : BindableBase
    {
        /// <summary>
        /// Text size is 17 until a caller sets it.
        /// </summary>
        private double _TextSize = 17;

        public double TextSize
        {
            get { return _TextSize; }
            set
            {
                _TextSize = value;
                // Setters raise the change even when the new value equals the old one, unlike
                // BindableBase.SetProperty.
                RaisePropertyChanged("TextSize");
            }
        }

        private bool _IsSelected;

        public bool IsSelected
        {
            get
            {
                return _IsSelected;
            }
            set
            {
                _IsSelected = value;
                RaisePropertyChanged("IsSelected");
            }
        }

        private string _PageKey;

        public string PageKey
        {
            get { return _PageKey; }
            set
            {
                _PageKey = value;
                RaisePropertyChanged("PageKey");
            }
        }

        private string _ItemTitle;

        public string ItemTitle
        {
            get { return _ItemTitle; }
            set
            {
                _ItemTitle = value;
                RaisePropertyChanged("ItemTitle");
            }
        }

        private string _StringIcon;

        public string StringIcon
        {
            get { return _StringIcon; }
            set
            {
                _StringIcon = value;
                RaisePropertyChanged("StringIcon");
            }
        }

        /// <summary>
        /// Child entries, which are null until assigned. Replacing the collection raises a Data
        /// change, while adding items notifies only through the collection itself.
        /// </summary>
        private ObservableCollection<MenuItemModel> _Data;

        public ObservableCollection<MenuItemModel> Data
        {
            get { return _Data; }
            set
            {
                _Data = value;
                RaisePropertyChanged("Data");
            }
        }
    }
}
