/*
 * Formats one wave and its tag into display strings for selection lists.
 */
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    public class WaveSettingDisp
    {
        public short index { get; set; }
        public string chIndex { get; set; }
        public string chNo { get; set; }
        public string tagNo { get; set; }
        public string tagComment { get; set; }

        public WaveSettingDisp(WaveSetting waveSetting, int no, string tagComment, TagInfo tagInfo)
        {
            this.index = waveSetting.index;
            // The zero-based index becomes a one-based, two-digit label, for example index 0 gives
            // "W01: ".
            this.chIndex = "W" + (waveSetting.index + 1).ToString("00") + ": ";
            // A configured ChannelNoConvertor takes precedence, and only without it is no padded
            // to four digits, for example 12 gives "CH0012".
            if (TagInfoUtility.ChannelNoConvertor != null)
            {
                this.chNo = TagInfoUtility.ChannelNoConvertor(tagInfo);
            }
            else
            {
                this.chNo = "CH" + no.ToString("0000");
            }
            // A non-empty comment gets a " : " prefix so it can be appended directly after the
            // other labels. A null or empty comment becomes an empty string.
            if (tagComment != null && tagComment.Length > 0)
            {
                this.tagComment = " : " + tagComment;
            }
            else
            {
                this.tagComment = "";
            }
            this.tagNo = tagInfo.tagNo;
        }
    }
}
