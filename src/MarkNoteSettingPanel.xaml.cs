/*
 * Edits a note mark's text and choose which of channel number, channel name, value and time to
 * display, and which wave the note belongs to. The constructor turns wave settings into display
 * entries, keeping only those with a tag on the same logical channel, and finds the entry for
 * waveNo. The panel then binds to itself.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    public partial class MarkNoteSettingPanel : UserControl
    {
        static public int stcWaveNo = -1;
        static public bool stcShowChNo = true;
        static public bool stcShowChName = true;
        static public bool stcShowValue = true;
        static public bool stcShowTime = true;

        public List<WaveSettingDisp> waveSettingDispList { get; set; }
        public WaveSettingDisp waveSettingDisp { get; set; }

        public string text { get; set; }
        public bool showChNo { get; set; }
        public bool showChName { get; set; }
        public bool showValue { get; set; }
        public bool showTime { get; set; }

        public MarkNoteSettingPanel(List<TagInfo> tagInfoList, List<WaveSetting> waveSettingList, int waveNo, string text, bool showChNo, bool showChName, bool showValue, bool showTime)
        {
            this.InitializeComponent();

            this.waveSettingDispList = new List<WaveSettingDisp>();
            if (waveSettingList != null)
            {
                foreach (var waveSetting in waveSettingList)
                {
                    // This pairs the wave with the tag whose channel number equals its logical
                    // channel number. Waves without a match are left out of the list.
                    TagInfo tagInfo = tagInfoList.Find((item) => { return item.channelInfo.no == waveSetting.logicalChNo; });
                    if (tagInfo != null)
                    {
                        int no = tagInfo.devChNo > 0 ? tagInfo.devChNo : tagInfo.channelInfo.no;
                        WaveSettingDisp waveSettingDisp = new WaveSettingDisp(waveSetting, no, tagInfo.tagComment, tagInfo);
                        this.waveSettingDispList.Add(waveSettingDisp);
                    }
                }
            }
            // This stays null when no listed wave has index waveNo.
            waveSettingDisp = waveSettingDispList.Find((item) => { return item.index == waveNo; });

            this.text = text;
            this.showChNo = showChNo;
            this.showChName = showChName;
            this.showValue = showValue;
            this.showTime = showTime;

            // This is assigned last because these auto-properties do not notify, so bindings must
            // read them once they are set.
            this.DataContext = this;
        }
    }
}
