using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// MultiIntervalStatisticPanel.xaml の相互作用ロジック
    /// </summary>
    public partial class MultiIntervalStatisticPanel : UserControl
    {
        /// <summary>
        /// データ計算が完成した時発生するイベント
        /// </summary>
        public event EventHandler DataSetupFinsh;
        /// <summary>
        /// 再計算のイベント
        /// </summary>
        public EventHandler ReCalculateEvent;
        /// <summary>
        /// ウィンドウの設定
        /// </summary>
        public Window Dialog;
        /// <summary>
        /// ウィンドウがクローズしたかどうか
        /// </summary>
        public bool IsClosed { get; set; }
        /// <summary>
        /// 計算結果を表示するパネルのリスト
        /// </summary> 
        private List<StatisticPanel> calcPanels = new List<StatisticPanel>();
        /// <summary>
        /// 95%の表示フラグ
        /// </summary>
        public bool isShowPercent95 = false;

        /// <summary>
        /// コンストラクタ
        /// </summary>
        public MultiIntervalStatisticPanel()
        {
            InitializeComponent();
            IsClosed = false;
        }

        /// <summary>
        /// 項目の設定
        /// </summary>
        /// <param name="results"> 計算結果のリスト</param>
        /// <param name="labelMode"> 単位表示モード </param>
        /// <param name="timeMode"> 時間表示モード </param>
        /// <param name="dimensionAutoConvert"> 単位自動表示設定 </param>
        public void Setup(List<StatisticResult> results, LabelMode labelMode, int timeMode, bool dimensionAutoConvert)
        {
            // CalcValidResultNum never returns 0, so an all-null result list rebuilds as an empty
            // grid on every call, with the dialog sized for one column.
            int calcResultNum = CalcValidResultNum(results);
            // The panels are rebuilt when the number of non-null results changes or all results
            // are null; otherwise the existing panels are refilled in order. This relies on the
            // non-null results keeping the same order.
            if (calcPanels.Count != calcResultNum || results.All(r => r == null))
            {
                grid.Children.Clear();
                grid.ColumnDefinitions.Clear();
                calcPanels.Clear();
                for (int i = 0; i < results.Count; i++)
                {
                    if (results[i] != null)
                    {
                        StatisticPanel panel = new StatisticPanel();
                        panel.isShowPercent95 = isShowPercent95;
                        panel.Setup(results[i], labelMode, timeMode, dimensionAutoConvert);

                        ColumnDefinition cDef = new ColumnDefinition();
                        cDef.Width = new GridLength(1, GridUnitType.Star);
                        grid.ColumnDefinitions.Add(cDef);

                        // The column is the count of columns made so far, so null results leave
                        // no gap.
                        panel.SetValue(Grid.ColumnProperty, grid.ColumnDefinitions.Count - 1);
                        panel.SetValue(Grid.RowProperty, 0);
                        panel.SetValue(FrameworkElement.HorizontalAlignmentProperty, HorizontalAlignment.Stretch);
                        panel.SetValue(FrameworkElement.VerticalAlignmentProperty, VerticalAlignment.Stretch);

                        grid.Children.Add(panel);
                        calcPanels.Add(panel);
                    }
                }
                // Dialog must be set before Setup triggers a rebuild. For example, 2 results give
                // 1160 px, or 1320 px when the 95% column is shown.
                Dialog.Width = 580 *calcResultNum;
                if (isShowPercent95)
                {
                    Dialog.Width = 660 * calcResultNum;
                }
                Dialog.Height = 400;
            }
            else
            {
                // index counts only the non-null results, so it matches calcPanels built above.
                int index = 0;
                for (int i = 0; i < results.Count; i++)
                {
                    if (results[i] != null)
                    {
                        calcPanels[index++].Setup(results[i], labelMode, timeMode, dimensionAutoConvert);
                    }
                }
            }

            // Raised on both the rebuild and the refill path.
            DataSetupFinsh?.Invoke(this, null);
        }

        /// <summary>
        /// 表示設定項目の更新
        /// </summary>
        /// <param name="labelMode"> 単位表示モード </param>
        /// <param name="timeMode"> 時間表示モード </param>
        public void UpdateDisplaySetting(LabelMode labelMode, int timeMode)
        {
            int index = 0;
            for (int i = 0; i < calcPanels.Count; i++)
            {
                calcPanels[index++].UpdateDisplaySetting(labelMode, timeMode);
            }
        }

        /// <summary>
        /// 再計算リクエスト
        /// </summary>
        public void Calculate()
        {
            if (ReCalculateEvent != null)
            {
                ReCalculateEvent(this, null);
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
                Dialog.Topmost = true;
                Dialog.Topmost = false;
            }
        }

        /// <summary>
        /// 有効な計算結果の数を算出する
        /// </summary>
        /// <param name="results"> 計算結果のリスト </param>
        /// <returns> 有効な計算結果の数 </returns>
        public static int CalcValidResultNum(List<StatisticResult> results)
        {
            // Result is at least 1, so callers can multiply or divide by it; for example, {null,
            // r} gives 1, and {} also gives 1.
            int result = 0;

            for (int i = 0; i < results.Count; i++)
            {
                if (results[i] != null)
                {
                    result++;
                }
            }

            if (result < 1)
            {
                result = 1;
            }

            return result;
        }

        private void btnReCalc_Click(object sender, RoutedEventArgs e)
        {
            if (ReCalculateEvent != null)
            {
                ReCalculateEvent(sender, e);
            }
        }

        private void btnCopy_Click(object sender, RoutedEventArgs e)
        {
            string tabStr = "";
            foreach (var panel in calcPanels)
            {
                // The text of each panel's Copy is joined with no separator added between panels.
                tabStr += panel.Copy();
            }
            Clipboard.SetDataObject(tabStr);
        }

        public List<StatisticDataModel> GetDataModel()
        {
            return calcPanels.Select(t => t.DataModel).ToList();
        }
    }
}
