/*
 * Combo box whose entries come from the JSON list keyed by Title, with a button that opens
 * WCommonListPanel in a dialog to edit that list. Loading builds the list and makes the control
 * its own DataContext. Closing the dialog swaps in the edited list, sets Text and saves the file.
 */
using CustomWindow;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor {
    public partial class WCustomCombobox : UserControl, INotifyPropertyChanged {
        public event PropertyChangedEventHandler PropertyChanged;
        public ObservableCollection<CommonListDataItem> TestPointDataList { get; set; }

        public string Title { get; set; }

        private string text;
        public string Text {
            get {
                return text;
            }
            set {
                text = value;
                OnPropertyChanged("Text");
            }
        }
        public CommonListDataItem SelectedItem {
            // 선택된게 없으면 null 리턴
            get {
                if (this.cbxList.SelectedItem == null) return null;
                return (CommonListDataItem)this.cbxList.SelectedItem;
            }
        }

        public static string SettingDataPath {
            get {
                return CommonListDataSource.SettingDataPath;
            }
            set {
                CommonListDataSource.SettingDataPath = value;
            }
        }

        public WCustomCombobox() {
            InitializeComponent();
        }

        public void SetTabIndex(int tabIndex) {
            this.cbxList.TabIndex = tabIndex;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e) {
            // Title must be set before Loaded because it picks the JSON key; the file is read
            // again each time Loaded fires.
            CommonListDataSource source = new CommonListDataSource(Title);
            this.TestPointDataList = source.dataList;

            // TestPointDataList is assigned without a change notification, so setting DataContext
            // after it is what makes the bindings pick it up.
            this.DataContext = this;
        }

        private void btnEditTestItem_Click(object sender, RoutedEventArgs e) {
            // Title이 설정 안 돼있으면 실행 불가.
            if (string.IsNullOrWhiteSpace(Title)) {
                return;
            }

            string selText = Text;
            WCommonListPanel panel = new WCommonListPanel();
            CustomDialog dialog = new CustomDialog(Application.Current.MainWindow, Title, false, panel) {
                Width = 600,
                Height = 450
            };


            // Double-clicking a row records its name and closes the dialog with a true result.
            panel.GridMouseDoubleClick += (btn, btne) => {
                selText = panel.SelectedItem.Name;
                dialog.DialogResult = true;
            };

            // Runs when the panel leaves the visual tree as the dialog closes. Text gets the
            // double-clicked name or keeps its earlier value, and the edited list is saved.
            panel.Unloaded += (wnd, wnde) => {
                // data update
                this.TestPointDataList = panel.GetNewDataSource();
                OnPropertyChanged("TestPointDataList");
                this.Text = selText;
                panel.Save();

            };

            panel.Setup(Title);

            dialog.ShowDialog();
        }

        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
}
