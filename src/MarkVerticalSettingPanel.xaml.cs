/*
 * Edits a vertical mark's text and diff-info flag, and which wave it refers to. The constructor
 * builds display entries for waves that have a tag on the same logical channel, then selects the
 * entry whose index equals waveNo.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace MelviRix.WPF.Controls.Monitor
{
    public partial class MarkVerticalSettingPanel : UserControl
    {
        static public int stcWaveNo = -1;

        public string text { get; set; }
        public bool showDiffInfo { get; set; }
        public List<WaveSettingDisp> waveSettingDispList { get; set; }
        public WaveSettingDisp waveSettingDisp { get; set; }

        public MarkVerticalSettingPanel(List<Data.Core.TagInfo> tagInfoList, List<Data.Core.WaveSetting> waveSettingList, int waveNo, string text, bool showDiffInfo)
        {
            this.InitializeComponent();

            this.waveSettingDispList = new List<WaveSettingDisp>();
            if (waveSettingList != null)
            {
                foreach (var waveSetting in waveSettingList)
                {
                    // Only a tag whose channel number equals the wave's logical channel number
                    // produces an entry. Unmatched waves are skipped.
                    Data.Core.TagInfo tagInfo = tagInfoList.Find((item) => { return item.channelInfo.no == waveSetting.logicalChNo; });
                    if (tagInfo != null)
                    {
                        // The positive device channel number is preferred over the logical one.
                        int no = tagInfo.devChNo > 0 ? tagInfo.devChNo : tagInfo.channelInfo.no;
                        WaveSettingDisp waveSettingDisp = new WaveSettingDisp(waveSetting, no, tagInfo.tagComment, tagInfo);
                        this.waveSettingDispList.Add(waveSettingDisp);
                    }
                }
            }
            // This is null when no entry has index waveNo.
            waveSettingDisp = waveSettingDispList.Find((item) => { return item.index == waveNo; });

            this.text = text;
            this.showDiffInfo = showDiffInfo;

            this.DataContext = this;
        }
    }
}
