/*
 * Edits an LVRT mark's ceiling and floor percentages for the phases before the drop, while dropped
 * and after recovery, the phase durations, and the fill color, in a WPF panel that binds to
 * itself. The constructor builds a wave list from tag and wave settings, loads templates from the
 * static MarkTemplateManager when one is set, and preselects the template whose parameters equal
 * the ones passed in. Most bindable properties forward to the private LVRTParam, so any handler
 * that replaces or changes it raises PropertyChanged by hand. The caller reads the edited rated
 * value and parameters back through GetLVRTParams.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using MelviRix.Data.Core;


namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// Holds a named, numbered set of LVRT parameters that a combo box can list. Each setter raises
    /// PropertyChanged even when the value is unchanged.
    /// </summary>
    public class LVRTMarkTemplate : INotifyPropertyChanged
    {
        private int _id;
        private string _name;
        private MarkLVRTParam _param;

        public int ID
        {
            get { return _id; }
            set
            {
                _id = value;
                this.OnPropertyChanged("ID");
            }
        }
        public string Name
        {
            get { return _name; }
            set
            {
                _name = value;
                this.OnPropertyChanged("Name");
            }
        }
        public MarkLVRTParam Param
        {
            get { return _param; }
            set
            {
                _param = value;
                this.OnPropertyChanged("Param");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
    }

    public partial class MarkLVRTSettingPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// This manager is shared by every panel. While it is null, no templates are loaded or
        /// saved, and DefaultLVRTParam falls back to built-in values.
        /// </summary>
        public static ILVRTMarkTemplateManager MarkTemplateManager = null;

        static private MarkLVRTParam _defaultLVRTParam;
        private LVRTRatedValueGetter _LVRTRatedValueGetter;

        /// <summary>
        /// The default is computed on a read only while the dropped, dropping and rising durations
        /// are all zero. It uses the first template's parameters if any exist, and otherwise the
        /// literal set below. A value set with those three durations all zero is replaced on the
        /// next read.
        /// </summary>
        static public MarkLVRTParam DefaultLVRTParam
        {
            get
            {
                if (_defaultLVRTParam.droppedDurationMS == 0 && _defaultLVRTParam.droppingDurationMS == 0 && _defaultLVRTParam.risingDurationMS == 0)
                {
                    List<LVRTMarkTemplate> templateList = null;
                    if (MarkTemplateManager != null)
                    {
                        templateList = MarkTemplateManager.GetTemplates();
                    }
                    if (templateList != null && templateList.Count > 0)
                    {
                        _defaultLVRTParam = templateList.First().Param;
                    }
                    else
                    {
                        _defaultLVRTParam = new MarkLVRTParam
                        {
                            ceilingPercentageBeforeDrop = 105,
                            floorPercentageBeforeDrop = 95,
                            ceilingPercentageWhenDropped = 55,
                            floorPercentageWhenDropped = 45,
                            ceilingPercentageAfterRecover = 105,
                            floorPercentageAfterRecover = 95,
                            beforeDropDurationMS = 1000,    //必ず1秒
                            droppingDurationMS = 20,        //スペック上限 10ms => 20ms
                            droppedDurationMS = 200,        //スペック上限 150ms改 => 200ms
                            risingDurationMS = 30,          //スペック上限 25ms => 30ms
                            afterRecoverDurationMS = 2000,  //必ず2秒
                            fillRegion = true,
                            regionColor = new ColorValue(127, 0, 0, 255)
                        };
                    }
                }
                return _defaultLVRTParam;
            }
            set { _defaultLVRTParam = value; }
        }

        static public int stcWaveNo = -1;

        /// <summary>
        /// Reads the image from the brush keyed "lvrt_mark_area" in the first merged resource
        /// dictionary of the application.
        /// </summary>
        public ImageSource SampleImage
        {
            get
            {
                return ((ImageBrush)Application.Current.Resources.MergedDictionaries[0]["lvrt_mark_area"]).ImageSource;
            }
        }
        public List<WaveSettingDisp> waveSettingDispList { get; set; }
        public WaveSettingDisp waveSettingDisp { get; set; }

        /// <summary>
        /// This is an auto-property with no notification, so BtnUpdateRatedValue_Click raises the
        /// change itself.
        /// </summary>
        public double RatedValue { get; set; }
        /// <summary>
        /// Each of these wrappers reads or writes one field of LVRTParam directly. Their setters
        /// raise no change event, so CBTemplate_SelectionChanged must list every one of them when
        /// LVRTParam is swapped.
        /// </summary>
        public double CeilingPercentageBeforeDrop
        {
            get { return LVRTParam.ceilingPercentageBeforeDrop; }
            set { LVRTParam.ceilingPercentageBeforeDrop = value; }
        }
        public double FloorPercentageBeforeDrop
        {
            get { return LVRTParam.floorPercentageBeforeDrop; }
            set { LVRTParam.floorPercentageBeforeDrop = value; }
        }
        public double CeilingPercentageWhenDropped
        {
            get { return LVRTParam.ceilingPercentageWhenDropped; }
            set { LVRTParam.ceilingPercentageWhenDropped = value; }
        }
        public double FloorPercentageWhenDropped
        {
            get { return LVRTParam.floorPercentageWhenDropped; }
            set { LVRTParam.floorPercentageWhenDropped = value; }
        }
        public double CeilingPercentageAfterRecover
        {
            get { return LVRTParam.ceilingPercentageAfterRecover; }
            set { LVRTParam.ceilingPercentageAfterRecover = value; }
        }
        public double FloorPercentageAfterRecover
        {
            get { return LVRTParam.floorPercentageAfterRecover; }
            set { LVRTParam.floorPercentageAfterRecover = value; }
        }
        public double BeforeDropDurationMS
        {
            get { return LVRTParam.beforeDropDurationMS; }
            set { LVRTParam.beforeDropDurationMS = value; }
        }
        public double DroppingDurationMS
        {
            get { return LVRTParam.droppingDurationMS; }
            set { LVRTParam.droppingDurationMS = value; }
        }
        public double DroppedDurationMS
        {
            get { return LVRTParam.droppedDurationMS; }
            set { LVRTParam.droppedDurationMS = value; }
        }
        public double RisingDurationMS
        {
            get { return LVRTParam.risingDurationMS; }
            set { LVRTParam.risingDurationMS = value; }
        }
        public double AfterRecoverDurationMS
        {
            get { return LVRTParam.afterRecoverDurationMS; }
            set { LVRTParam.afterRecoverDurationMS = value; }
        }

        public bool FillRegion
        {
            get { return LVRTParam.fillRegion; }
            set { LVRTParam.fillRegion = value; }
        }

        /// <summary>
        /// Alpha is fixed at 255 here because opacity is edited separately through
        /// RegionColorOpacity, which maps to regionColor.A.
        /// </summary>
        public System.Windows.Media.Brush RegionColorBrush
        {
            get
            {
                System.Windows.Media.Color color = new System.Windows.Media.Color
                {
                    A = 255,
                    R = (byte)LVRTParam.regionColor.R,
                    G = (byte)LVRTParam.regionColor.G,
                    B = (byte)LVRTParam.regionColor.B
                };
                return new SolidColorBrush(color);
            }
        }
        public double RegionColorOpacity
        {
            get { return LVRTParam.regionColor.A; }
            // The slider's double is rounded to the stored integer alpha, for example 127.6
            // becomes 128.
            set { LVRTParam.regionColor.A = (int)Math.Round(value); }
        }

        private MarkLVRTParam LVRTParam;

        public List<LVRTMarkTemplate> TemplateList { get; private set; }
        /// <summary>
        /// This holds -1 when no template's parameters match the current ones, or when no manager
        /// was set.
        /// </summary>
        public int TemplateSelectIndex { get; set; }
        public string TemplateSelectName { get; set; }

        private bool isInit = true;
        public MarkLVRTSettingPanel(List<TagInfo> tagInfoList, List<WaveSetting> waveSettingList, int waveNo, double ratedValue, MarkLVRTParam LVRTParam, LVRTRatedValueGetter ratedValueGetter)
        {
            this.InitializeComponent();

            this.waveSettingDispList = new List<WaveSettingDisp>();
            if (waveSettingList != null)
            {
                foreach (var waveSetting in waveSettingList)
                {
                    // A wave is listed only if some tag's channel number equals the wave's logical
                    // channel number. Waves without such a tag are skipped.
                    TagInfo tagInfo = tagInfoList.Find((item) => { return item.channelInfo.no == waveSetting.logicalChNo; });
                    if (tagInfo != null)
                    {
                        // The device channel number is shown when it is positive. Otherwise the
                        // logical channel number is used, for example devChNo 0 with channel 7
                        // gives 7.
                        int no = tagInfo.devChNo > 0 ? tagInfo.devChNo : tagInfo.channelInfo.no;
                        WaveSettingDisp waveSettingDisp = new WaveSettingDisp(waveSetting, no, tagInfo.tagComment, tagInfo);
                        this.waveSettingDispList.Add(waveSettingDisp);
                    }
                }
            }
            // This is null when no listed wave has index waveNo; the rated-value button then uses
            // the default value.
            waveSettingDisp = waveSettingDispList.Find((item) => { return item.index == waveNo; });

            // テンプレート
            if (MarkTemplateManager != null)
            {
                this.TemplateList = MarkTemplateManager.GetTemplates();
                // The match is computed against the parameter passed in, before it is stored in
                // the field below.
                this.TemplateSelectIndex = GetMatchTemplateIndex(this.TemplateList, LVRTParam);
            }
            
            this.RatedValue = ratedValue;

            this.LVRTParam = LVRTParam;
            _LVRTRatedValueGetter = ratedValueGetter;

            // This is assigned last so that bindings first read the properties after all of them
            // are filled in, since most of them do not notify.
            this.DataContext = this;
        }

        /// <summary>
        /// The caller uses this to collect the result after the panel has been edited. It returns
        /// the current LVRTParam, which may have been replaced by a template selection.
        /// </summary>
        public void GetLVRTParams(out double ratedValue, out MarkLVRTParam param)
        {
            ratedValue = RatedValue;
            param = LVRTParam;
        }

        #region "event"
        public event PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged(string name)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(name));
            }
        }
        
        private void BtnUpdateRatedValue_Click(object sender, RoutedEventArgs e)
        {
            // 100 is used when no getter is set, no wave is selected or the getter reports failure.
            double ratedValue = 100;
            if (_LVRTRatedValueGetter != null && waveSettingDisp != null)
            {
                // On a failed lookup the getter's out value is discarded and 100 is used instead.
                if(!_LVRTRatedValueGetter(waveSettingDisp.tagNo, out ratedValue))
                {
                    ratedValue = 100;
                }
            }
            // The value is rounded to four decimals, for example 219.99996 becomes 220.
            this.RatedValue = Math.Round(ratedValue, 4);
            this.OnPropertyChanged("RatedValue");
        }

        private void BtnSaveTemplate_Click(object sender, RoutedEventArgs e)
        {
            // Saving needs a selected template within range and a manager. Otherwise the click
            // does nothing.
            if (this.TemplateList != null && this.TemplateSelectIndex >= 0 && this.TemplateSelectIndex < this.TemplateList.Count && MarkTemplateManager != null)
            {
                bool ret = MarkTemplateManager.SaveTemplate(TemplateList[TemplateSelectIndex].ID, TemplateSelectName, LVRTParam);
                // The in-memory entry takes the new name and parameters whether or not
                // SaveTemplate reported success. The TemplateList notification below makes the
                // combo box reread the names.
                TemplateList[TemplateSelectIndex].Name = TemplateSelectName;
                TemplateList[TemplateSelectIndex].Param = LVRTParam;
                if (ret)
                {
                    MelviRix.Message.MessageDialog.ShowMessage(Application.Current.MainWindow, "保存成功", "");
                }
                else
                {
                    MelviRix.Message.MessageDialog.ShowError(Application.Current.MainWindow, "保存失败！", "");
                }
                this.OnPropertyChanged("TemplateList");
            }
        }

        /// <summary>
        /// This is static so that custom colors picked in the dialog carry over to later dialogs
        /// opened from any panel.
        /// </summary>
        static int[] customColors = null;
        
        private void BtnRegionColor_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.ColorDialog colorDialog = new System.Windows.Forms.ColorDialog();
            this.RestoreCustomColors(colorDialog);

            // The dialog starts from the current color, including its alpha. Color.FromArgb throws
            // if any component lies outside 0 to 255.
            colorDialog.Color = this.ConvertColor(LVRTParam.regionColor);
            if (colorDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                this.StoreCustomColors(colorDialog);
                // Only RGB is taken from the dialog, and the existing alpha, which is the opacity,
                // is kept.
                LVRTParam.regionColor = new ColorValue(LVRTParam.regionColor.A, (int)colorDialog.Color.R, (int)colorDialog.Color.G, (int)colorDialog.Color.B);
                this.OnPropertyChanged("RegionColorBrush");
            }
        }
        
        void StoreCustomColors(System.Windows.Forms.ColorDialog dlg)
        {
            customColors = dlg.CustomColors;
        }
        void RestoreCustomColors(System.Windows.Forms.ColorDialog dlg)
        {
            if (customColors != null)
            {
                dlg.CustomColors = customColors;
            }
        }
        
        System.Drawing.Color ConvertColor(ColorValue c)
        {
            return System.Drawing.Color.FromArgb(c.A, c.R, c.G, c.B);
        }
        private void SliderOpacity_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
        }        
        #endregion

        private void CBTemplate_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // This reads TemplateSelectIndex, so the index must already hold the new selection
            // when the handler runs.
            if(TemplateSelectIndex >=0 && TemplateSelectIndex <TemplateList.Count)
            {
                LVRTParam = TemplateList[TemplateSelectIndex].Param;
                TemplateSelectName = TemplateList[TemplateSelectIndex].Name;
                // Every wrapper over LVRTParam is announced here because the field was replaced
                // wholesale and none of those setters notify on their own.
                this.OnPropertyChanged("CeilingPercentageBeforeDrop");
                this.OnPropertyChanged("FloorPercentageBeforeDrop");
                this.OnPropertyChanged("CeilingPercentageWhenDropped");
                this.OnPropertyChanged("FloorPercentageWhenDropped");
                this.OnPropertyChanged("CeilingPercentageAfterRecover");
                this.OnPropertyChanged("FloorPercentageAfterRecover");
                this.OnPropertyChanged("BeforeDropDurationMS");
                this.OnPropertyChanged("DroppingDurationMS");
                this.OnPropertyChanged("DroppedDurationMS");
                this.OnPropertyChanged("RisingDurationMS");
                this.OnPropertyChanged("AfterRecoverDurationMS");
                this.OnPropertyChanged("FillRegion");
                this.OnPropertyChanged("RegionColorBrush");
                this.OnPropertyChanged("RegionColorOpacity");
                this.OnPropertyChanged("TemplateSelectName");
            }
        }

        /// <summary>
        /// Returns the first index whose parameters equal param by ==, or -1 if none match. It
        /// indexes the TemplateList property, which the constructor has just set to the same list.
        /// </summary>
        private int GetMatchTemplateIndex(List<LVRTMarkTemplate> templateList, MarkLVRTParam param)
        {
            int index = -1;
            for (int i = 0; i < templateList.Count; i++)
            {
                if (this.TemplateList[i].Param == param)
                {
                    index = i;
                    break;
                }
            }
            return index;
        }

        private void CBWave_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // The first selection change after construction only clears isInit. Each later change
            // refetches the rated value for the selected wave through the button's handler.
            if(isInit == false)
            {
                this.BtnUpdateRatedValue_Click(this, null);
                return;
            }
            isInit = false;
        }
    }
}
