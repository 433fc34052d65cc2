/*
 * Arranges several monitor groups' data list panels side by side in tabs, one tab per display
 * group, and keeps their selected time ranges in step. Setup builds each tab as a Grid that holds
 * one DataListViewPanel for each monitor group with channels in that display group. A range chosen
 * in one panel flows through UpdateSelection to the other panels of the selected tab and then out
 * through SelectionRangeChanged. The last range is held in rangeStart and rangeEnd, which every
 * tab shares. UserControl_SizeChanged switches each grid between side-by-side columns and stacked
 * rows around a width of 1200.
 */
using MelviRix.Data.Core;
using MelviRix.Monitor;
using MelviRix.Wpf.Controls;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// MultiIntervalDataListViewPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class MultiIntervalDataListViewPanel : UserControl
    {
        /// <summary>
        /// These are public delegate fields rather than events, so assigning one replaces any
        /// earlier handler. SelectionRangeChanged is raised with a null sender, and
        /// SelectedGroupChanged is given the tab index.
        /// </summary>
        public SelectionRangeChangedEvent SelectionRangeChanged;
        public SelectedGroupChanged SelectedGroupChanged;

        /// <summary>
        /// These hold the last range pushed to the panels and stay at DateTime.MinValue until the
        /// first selection arrives. All tabs share one pair.
        /// </summary>
        private DateTime rangeStart = DateTime.MinValue;
        private DateTime rangeEnd = DateTime.MinValue;

        /// <summary>
        /// This is the hosting window and may be null. CloseDialog and BringToFront do nothing
        /// while it is unset.
        /// </summary>
        public Window Dialog;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MultiIntervalDataListViewPanel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// 表項目の設定
        /// </summary>
        /// <param name="monitorGroups"> モニターグループ情報のリスト </param>
        /// <param name="selectedGroupIndex"> 選択するグループ </param>
        public void Setup(List<SMonitorGroupInfo> monitorGroups, int selectedGroupIndex = 0)
        {
            // A null or empty list leaves the existing tabs in place. The selection step below
            // still runs.
            if (monitorGroups != null && monitorGroups.Count > 0)
            {
                tabControl.Items.Clear();
                int groupCount = 0;
                // The set and order of display groups come from the first monitor group's setting
                // alone.
                if (monitorGroups[0].DisplaySetting != null)
                {
                    groupCount = monitorGroups[0].DisplaySetting.groups.Length;
                }

                // Tabs are made only for display groups that some monitor group uses, so tab
                // indices can differ from display group indices. For example, with groups 0 and 2
                // in use, group 2 becomes tab 1.
                for (int dispGroupIndex = 0; dispGroupIndex < groupCount; dispGroupIndex++)
                {
                    if (CheckGroupSetting(dispGroupIndex, monitorGroups))
                    {
                        ColorAnimationTabItem item = new ColorAnimationTabItem();
                        GroupSetting groupSetting = monitorGroups[0].DisplaySetting.groups[dispGroupIndex];
                        item.Header = groupSetting.groupName;
                        Grid grid = new Grid();

                        // Each monitor group that has channels in this display group gets one
                        // star-sized column, so the panels share the width equally. A control
                        // already laid out below 1200 px gets rows instead, as on resizing.
                        bool stacked = ActualWidth > 0 && ActualWidth < 1200;
                        for (int monitorGroupIndex = 0; monitorGroupIndex < monitorGroups.Count; monitorGroupIndex++)
                        {
                            IDataProvider dataProvider = monitorGroups[monitorGroupIndex].DataProvider;
                            DisplaySetting setting = monitorGroups[monitorGroupIndex].DisplaySetting;
                            if (DisplaySettingHelper.CheckGroupChannels(dataProvider, setting, dispGroupIndex))
                            {
                                DataListViewPanel panel = new DataListViewPanel();
                                panel.Setup(dataProvider, setting, dispGroupIndex, monitorGroups[monitorGroupIndex].MonitorGroupNo);

                                ColumnDefinition cDef = new ColumnDefinition();
                                cDef.Width = new GridLength(1, GridUnitType.Star);
                                if (stacked)
                                    grid.RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
                                else
                                    grid.ColumnDefinitions.Add(cDef);

                                // The column (or row) is the count of those made so far, so a
                                // skipped group leaves no gap.
                                panel.SetValue(Grid.ColumnProperty, stacked ? 0 : grid.ColumnDefinitions.Count - 1);
                                panel.SetValue(Grid.RowProperty, stacked ? grid.RowDefinitions.Count - 1 : 0);
                                panel.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                                panel.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);
                                // The lambda captures the panel made in this pass of the loop, so
                                // each handler reports its own panel as the sender and that panel
                                // is left out of the echo.
                                panel.SelectionRangeChanged += (sender, start, end) =>
                                {
                                    UpdateSelection(panel, start, end);
                                };

                                grid.Children.Add(panel);
                            }
                        }

                        item.Content = grid;
                        tabControl.Items.Add(item);
                    }
                }
            }

            // selectedGroupIndex is a tab index, which counts only the tabs that were made.
            if (tabControl.Items.Count > 0)
            {
                tabControl.SelectedIndex = selectedGroupIndex;
            }
        }

        /// <summary>
        /// 表示設定の更新
        /// </summary>
        /// <param name="settings"> 表示設定 </param>
        public void UpdateDisplaySetting(List<DisplaySetting> settings)
        {
            // Only the visible tab's panels change. Settings are matched to panels by position,
            // and the loop stops at the shorter of the two lists.
            List<DataListViewPanel> panels = GetGroupDataListViewPanels(tabControl.SelectedItem as TabItem);
            if(panels != null)
            {
                for (int groupIndex = 0; groupIndex < panels.Count && groupIndex < settings.Count; groupIndex++)
                {
                    panels[groupIndex].UpdateDisplaySetting(settings[groupIndex]);
                }
            }
        }
  
        /// <summary>
        /// 表示範囲の更新
        /// </summary>
        /// <param name="sender"> 送信元 </param> 
        /// <param name="start"> 開始日時 </param>
        /// <param name="end"> 終了日時 </param>
        public void UpdateSelection(DataListViewPanel sender, DateTime start, DateTime end)
        {
            // This overload always pushes the range and raises SelectionRangeChanged, even when
            // the range is unchanged.
            if (rangeStart != start)
            {
                rangeStart = start;
            }

            if (rangeEnd != end)
            {
                rangeEnd = end;
            }

            List<DataListViewPanel> panels = GetGroupDataListViewPanels(tabControl.SelectedItem as TabItem);
            if(panels != null)
            {
                foreach (DataListViewPanel panel in panels)
                {
                    // The panel that raised the change already shows the range, so it is skipped.
                    if (panel != sender)
                    {
                        panel.UpdateSelection(rangeStart, rangeEnd);
                    }
                }
            }
            SelectionRangeChanged?.Invoke(null, rangeStart, rangeEnd);
        }

        /// <summary>
        /// 表示範囲の更新
        /// </summary>
        /// <param name="start"> 開始日時 </param>
        /// <param name="end"> 終了日時 </param>
        /// <param name="groupNo"> データ表示グループ番号 </param>
        public void UpdateSelection(DateTime start, DateTime end, int groupNo)
        {
            // Unlike the other overload, this one does nothing when the range is unchanged and
            // does not raise SelectionRangeChanged. That keeps a range arriving from outside from
            // being sent back out.
            bool isChanged = false;
            if (rangeStart != start)
            {
                isChanged = true;
                rangeStart = start;
            }

            if (rangeEnd != end)
            {
                isChanged = true;
                rangeEnd = end;
            }

            if (isChanged)
            {
                List<DataListViewPanel> panels = GetGroupDataListViewPanels(tabControl.SelectedItem as TabItem);
                if(panels != null)
                {
                    foreach (DataListViewPanel panel in panels)
                    {
                        // Only panels whose GroupNo equals groupNo take the range. The list can
                        // hold nulls for grid children that are not DataListViewPanel.
                        if (panel != null && panel.GroupNo == groupNo)
                        {
                            panel.UpdateSelection(rangeStart, rangeEnd);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// タブのインデックスの変更
        /// </summary>
        /// <param name="index"> タブインデックス </param>
        public void ChangeGroup(int index)
        {
            // An out-of-range index is ignored rather than changing the selected tab.
            if (index >= 0 && index < tabControl.Items.Count)
            {
                tabControl.SelectedIndex = index;
            }
        }

        /// <summary>
        /// ウィンドウのクロース
        /// </summary>
        public void CloseDialog()
        {
            if (Dialog != null)
            {
                Dialog.Close();
            }
        }

        /// <summary>
        /// ウィンドウのフロントへの移動
        /// </summary>
        public void BringToFront()
        {
            if (Dialog != null)
            {
                // Setting Topmost and then clearing it raises the window above the others without
                // leaving it pinned on top.
                Dialog.Topmost = true;
                Dialog.Topmost = false;
            }
        }

        /// <summary>
        /// The result is null when there is no tab or its grid is empty. Otherwise it has one entry
        /// per grid child in child order, with null for any child that is not a DataListViewPanel.
        /// </summary>
        private List<DataListViewPanel> GetGroupDataListViewPanels(TabItem item)
        {
            List<DataListViewPanel> panels = null;
            if (item != null)
            {
                Grid grid = item.Content as Grid;
                if (grid != null && grid.Children.Count > 0)
                {
                    panels = new List<DataListViewPanel>();
                    for (int index = 0; index < grid.Children.Count; index++)
                    {
                        panels.Add(grid.Children[index] as DataListViewPanel);
                    }
                }
            }
            return panels;
        }

        /// <summary>
        /// The result is true as soon as any monitor group marks display group index as used, and
        /// the loop stops there.
        /// </summary>
        private bool CheckGroupSetting(int index, List<SMonitorGroupInfo> monitorGroups)
        {
            bool isGroupSetting = false;

            for (int i = 0; i < monitorGroups.Count && !isGroupSetting; i++)
            {
                isGroupSetting = monitorGroups.ElementAt(i).DisplaySetting.groups[index].use;
            }

            return isGroupSetting;
        }

        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            int baseWidth = 1200;
            // Crossing checks use PreviousSize, which is 0 on the first layout pass. A first pass
            // at 1200 or wider re-lays the grid as columns, and a narrower one stacks the panels
            // in rows.
            bool fromWide = e.PreviousSize.Width >= baseWidth || (e.PreviousSize.Width == 0 && e.NewSize.Width < baseWidth);
            for(int i = 0 ;i < tabControl.Items.Count; i++)
            {
                // Every tab is re-laid, not only the visible one, so hidden tabs already match the
                // width when they are shown.
                Grid grid = (tabControl.Items[i] as TabItem).Content as Grid;
                if (grid != null)
                {
                    if (fromWide)
                    {
                        if (e.NewSize.Width < baseWidth)
                        {
                            // Stacked layout uses one star row per child and a single column, so
                            // the panels share the height equally.
                            int childCount = grid.Children.Count;
                            grid.ColumnDefinitions.Clear();
                            grid.RowDefinitions.Clear();

                            for (int j = 0; j < childCount; j++)
                            {
                                var rc = new RowDefinition();
                                rc.Height = new GridLength(1, GridUnitType.Star);
                                grid.RowDefinitions.Add(rc);
                            }
                            
                            var cc = new ColumnDefinition();
                            cc.Width = new GridLength(1, GridUnitType.Star);
                            grid.ColumnDefinitions.Add(cc);

                        }
                    }
                    else
                    {
                        if(e.PreviousSize.Width < baseWidth)
                        {
                            if(e.NewSize.Width >= baseWidth)
                            {
                                // Wide layout uses one star column per child and a single row.
                                int childCount = grid.Children.Count;
                                grid.ColumnDefinitions.Clear();
                                grid.RowDefinitions.Clear();
                                for (int j = 0; j < childCount; j++)
                                {
                                    ColumnDefinition definition = new ColumnDefinition();
                                    definition.Width = new GridLength(1, GridUnitType.Star);
                                    grid.ColumnDefinitions.Add(definition);
                                }

                                var rd = new RowDefinition();
                                rd.Height = new GridLength(1, GridUnitType.Star);
                                grid.RowDefinitions.Add(rd);
                            }
                        }
                    }

                    // Children are placed by their index in Children, which matches the order
                    // Setup added them in.
                    for (int j = 0; j < grid.Children.Count; j++)
                    {
                        DataListViewPanel panel = grid.Children[j] as DataListViewPanel;
                        if(panel != null)
                        {
                            if (fromWide)
                            {
                                if (e.NewSize.Width < baseWidth)
                                {
                                    Grid.SetRow(panel, j);
                                    Grid.SetColumn(panel, 0);
                                }
                            }
                            else
                            {
                                if (e.PreviousSize.Width < baseWidth)
                                {
                                    if (e.NewSize.Width >= baseWidth)
                                    {
                                        Grid.SetColumn(panel, j);
                                        Grid.SetRow(panel, 0);
                                    }
                                }
                            }
                        }
                    }
                }
            }

        }

        /// <summary>
        /// The index passed on is the tab index, not the display group index.
        /// </summary>
        private void tabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (SelectedGroupChanged != null)
            {
                SelectedGroupChanged(this, tabControl.SelectedIndex);
            }
        }
    }
}
