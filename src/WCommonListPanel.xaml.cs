/*
 * Edits a named list of text entries kept in a shared JSON file. CommonListDataSource loads the
 * array stored under one key of commonListSource.json into an ObservableCollection of
 * CommonListDataItem. Its Save writes that collection back under the same key and keeps the other
 * keys as read at load time. WCommonListPanel binds its grid to that collection after Setup, then
 * adds, removes and moves rows in it and raises GridMouseDoubleClick or AddClicked for its host.
 * Setup has to run before any other call that uses the data source.
 */
using CustomWindow;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MelviRix.WPF.Controls.Monitor {
    public partial class WCommonListPanel : UserControl {
        //data dmain
        private CommonListDataSource dataModel;

        public EventHandler GridMouseDoubleClick;
        public EventHandler AddClicked;

        // property
        public bool EnableEdit {
            set {
                dataGrid.IsReadOnly = !value;
            }
            get {
                return !dataGrid.IsReadOnly;
            }
        }
        public CommonListDataItem SelectedItem {
            get {
                // 선택된게 없으면 null 리턴
                if (dataGrid.SelectedItem == null) return null;
                return (CommonListDataItem)dataGrid.SelectedItem;
            }
        }

        public WCommonListPanel() {
            InitializeComponent();

            GridMouseDoubleClick = null;
            AddClicked = null;
        }

        #region json
        // 데이터 불러옴
        public void Setup(string jsonKey) {
            dataModel = new CommonListDataSource(jsonKey);
            this.dataGrid.Columns[0].Header = jsonKey;
            // The header shows the key, and the grid is bound to the loaded collection itself, so
            // edits in the grid change what Save writes.
            this.dataGrid.ItemsSource = dataModel.dataList;
        }

        // 간단하게 스트링으로 추가
        public void AddItem(string content) {
            // Added through the collection, so the row shows at once; it is written to the file
            // only after Save.
            CommonListDataItem tmpDataItem = new CommonListDataItem { Name = content };
            dataModel.dataList.Add(tmpDataItem);

            this.dataGrid.ItemsSource = dataModel.dataList;
        }
        #endregion

        #region button event
        // ADD 버튼 클릭
        private void btnAdd_Click(object sender, RoutedEventArgs e) {
            // 리스너 없으면 잘 됨
            if (this.AddClicked == null) {
                // With no AddClicked subscriber, an empty row is appended to type into; if left
                // blank, Save drops it.
                CommonListDataItem tmpDataItem = new CommonListDataItem { Name = "" };
                dataModel.dataList.Add(tmpDataItem);
                this.dataGrid.ItemsSource = dataModel.dataList;
                return;
            }
            AddClicked.Invoke(this, null);
        }

        // DELETE 버튼 클릭
        private void btnRemove_Click(object sender, RoutedEventArgs e) {
            // 선택된게 있으면 삭제
            for (int i = 0; i < this.dataGrid.SelectedItems.Count; i--, i++) {
                // The step expression leaves i at 0, so each pass removes whichever item is first
                // in SelectedItems, and the loop runs until the grid's selection is empty.
                dataModel.dataList.Remove((CommonListDataItem)dataGrid.SelectedItems[i]);
            }
            // 내가 넣은게 먹히지 않아서 새로 넣어줌.
            this.dataGrid.ItemsSource = dataModel.dataList;
        }

        #endregion

        public void Save() {
            dataModel.Save();
        }

        public void SetDirectory(string directory) {
            // Sets the static path for every CommonListDataSource, existing ones included, since
            // the full path is rebuilt on each load and each Save.
            CommonListDataSource.SettingDataPath = directory;
        }

        // test point 생성전용
        public ObservableCollection<CommonListDataItem> GetNewDataSource() {
            return dataModel.dataList;
        }

        #region Move

        /// <summary>
        /// Moves the selected row one place by removing it and inserting a new item with the same
        /// Name at the target index. For example, with three rows, Down on index 0 targets 1, while
        /// Down on index 2 keeps 2, so the row is reinserted where it was.
        /// </summary>
        private void buttonMove_Click(object sender, RoutedEventArgs e) {
            if (dataGrid.SelectedItem == null) return;

            CommonListDataItem selectedItem = (CommonListDataItem)dataGrid.SelectedItem;
            CommonListDataItem tmpDataItem = new CommonListDataItem { Name = selectedItem.Name };
            int selectedIdx = dataGrid.SelectedIndex;

            if (sender == this.btnUp) {
                if (dataGrid.SelectedIndex > 0) {
                    selectedIdx = dataGrid.SelectedIndex - 1;
                }
            }
            else if (dataGrid.SelectedIndex < dataModel.dataList.Count - 1) {
                selectedIdx = dataGrid.SelectedIndex + 1;
            }

            dataModel.dataList.Remove(selectedItem);
            dataModel.dataList.Insert(selectedIdx, tmpDataItem);

            dataGrid.SelectedIndex = selectedIdx;
            dataGrid.ScrollIntoView(tmpDataItem);
        }

        #endregion Move

        #region mouse event

        private void dataGrid_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // 이벤트 리스너가 없으면 이벤트 취소
            if (GridMouseDoubleClick == null)
                return;

            // 헤더 더블클릭
            if (e.Device.Target is DataGridColumnHeader)
                return;
            // 세로 스크롤바 더블클릭
            if (e.Device.Target is ScrollViewer)
                return;
            // 리사이즈
            if (e.Device.Target is Thumb)
                return;

            //전체 정보에서 
            CommonListDataItem dataItem = (CommonListDataItem)this.dataGrid.SelectedItem;

            //포커스가 없으면 강제로 가완보안 떼주면서 포커스 설정
            this.btnRemove.Focus();

            // 정상이면 실행
            if (dataItem != null) {
                // The row captured before the focus change is written back as the selection before
                // the event fires, so the handler reads it through SelectedItem.
                this.dataGrid.SelectedItem = dataItem;
                GridMouseDoubleClick.Invoke(this, null);
            }
        }

        #endregion mouse event
    }

    #region data item
    /// <summary>
    /// JSON
    /// </summary>
    public class CommonListDataSource
    {
	    private const string commonListFile = "commonListSource.json";

	    public ObservableCollection<CommonListDataItem> dataList { get; set; }
	    static public string SettingDataPath { get; set; }

	    /// <summary>
	    /// The whole parsed file, kept so that Save rewrites only this instance's key and leaves
	    /// the others as they were at load.
	    /// </summary>
	    private JObject root;
	    private string jsonKey;

        #region constructer
        static CommonListDataSource() {
            SettingDataPath = MakeSettingDataPath();
        }

        public CommonListDataSource(string jsonKey) {
            this.jsonKey = jsonKey;
            this.GetDataSource(this.jsonKey);
        }

        /// <summary>
        /// A missing or blank file leaves root and the list empty. A file without the key gets an
        /// empty array under it, in memory only. Each array element has to be an object, and its
        /// Name becomes one item.
        /// </summary>
        private void GetDataSource(string jsonKey) {
            root = new JObject();
            dataList = new ObservableCollection<CommonListDataItem>();

            string settingPath = GetSettingDataFullPath();
            string jsonString = string.Empty;

            if (File.Exists(settingPath)) jsonString = File.ReadAllText(settingPath);

            if (!string.IsNullOrWhiteSpace(jsonString)) {
                // Throws if the file's text is not a valid JSON object.
                root = JObject.Parse(jsonString);
                // 키 없으면 알아서 넣어준다.
                if (root[jsonKey] == null) {
                    root[jsonKey] = new JArray();
                    return;
                }

                // 키 데이터 읽음
                foreach (var entry in root[jsonKey].ToList()) {
                    CommonListDataItem tmpData = new CommonListDataItem {
                        Name = entry.Value<string>("Name")
                    };
                    dataList.Add(tmpData);
                }
            }

        }
        #endregion

        /// <summary>
        /// Replaces this key's array, skipping null or whitespace names. It writes the whole root
        /// as UTF-8 to the path that is current at call time, creating the file if needed.
        /// </summary>
        public void Save() {
            JArray list = new JArray();
            root[this.jsonKey] = list;

		    foreach (var data in dataList) {
			    if (string.IsNullOrWhiteSpace(data.Name)) continue;

			    JObject entry = new JObject {["Name"] = data.Name};
			    list.Add(entry);
		    }

		    File.WriteAllText(GetSettingDataFullPath(), root.ToString(), Encoding.UTF8);
	    }

        /// <summary>
        /// The default folder is the one holding the running process's main executable.
        /// </summary>
        private static string MakeSettingDataPath() {
            return Path.GetDirectoryName(System.Diagnostics.Process.GetCurrentProcess().MainModule.FileName);
        }

        private static string GetSettingDataFullPath() {
            return Path.Combine(SettingDataPath, commonListFile);
        }
    }

    public class CommonListDataItem : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        private string name;
        /// <summary>
        /// Raises PropertyChanged on every set, even when the value is unchanged, so bound cells
        /// refresh.
        /// </summary>
        public string Name {
            set {
                name = value;
                OnPropertyChanged("Name");
            }
            get {
                return name;
            }
        }

        protected void OnPropertyChanged(string name) {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
        }
    }
    #endregion
}
