// The example host: one window with a WMultiGroupMonitorPanel, fed by an in-memory data provider
// that grows on a timer. Windows only (WPF).
using System;
using System.Windows;
using System.Windows.Threading;
using MelviRix.Data.Core;
using MelviRix.WPF.Controls.Monitor;

namespace MonitorExample
{
    public class MainWindow : Window
    {
        [STAThread]
        public static void Main()
        {
            new Application().Run(new MainWindow());
        }

        /// <summary>
        /// Four channels at 0.1 s per sample, the same as the 100 ms timer. Sample times are
        /// computed as number × interval, so they track the clock only while ticks keep pace.
        /// </summary>
        private readonly ExampleDataProvider provider = new ExampleDataProvider(4, 0.1);
        private readonly DisplaySetting setting = new DisplaySetting { autoX = true, autoY = true };
        private readonly WMultiGroupMonitorPanel panel = new WMultiGroupMonitorPanel();
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(100) };

        public MainWindow()
        {
            Title = "Monitor example";
            Width = 1000;
            Height = 600;
            Content = panel;

            // Two used groups: channels 0 and 1 in the first, channels 2 and 3 in the second.
            setting.groups = new[] { MakeGroup("Group 1", 0), MakeGroup("Group 2", 2) };

            // The mark's data time comes from the provider's derived time for dataNo. It is stored
            // in the setting before the panel is given it.
            panel.AppendMarkEvent = (sender, monitorGroupNo, dataNo, groupMask, mark) =>
            {
                DataMark dataMark = new DataMark { MarkNo = -1, dataNo = dataNo, groupMask = groupMask, label = mark, time = DateTime.Now };
                provider.GetTime(dataNo, out dataMark.dataTime);
                setting.AddMark(dataMark);
                panel.AppendMark(dataMark);
            };
            panel.DeleteMarkEvent = (sender, monitorGroupNo, groupNo, start, end) =>
            {
                // The mask has one bit per group: groupNo 1 gives 2.
                setting.DeleteMark(1L << groupNo, start, end);
                panel.DeleteMark(monitorGroupNo, groupNo, start, end);
            };

            // Setup and Start run before the timer starts, so the first tick already finds the
            // panel set up.
            panel.Setup(provider, setting, (int)MonitorType.Both);
            panel.Start();

            timer.Tick += (sender, e) =>
            {
                // The sample is added first, so UpdateData sees the new NextNo.
                provider.AddSample();
                panel.UpdateData();
            };
            timer.Start();
        }

        private GroupSetting MakeGroup(string name, int firstChannel)
        {
            GroupSetting group = new GroupSetting { use = true, groupName = name, dataPerLine = 100, lineWidth = 1, cursorA = -1, cursorB = -1 };
            group.waves = new WaveSetting[2];
            for (int n = 0; n < group.waves.Length; n++)
            {
                // A scale of ±1.5 holds the sine's ±1 with a margin.
                group.waves[n] = new WaveSetting
                {
                    use = true,
                    index = (short)n,
                    logicalChNo = firstChannel + n,
                    color = new ColorValue(255, n == 0 ? 255 : 0, 0, n == 0 ? 0 : 255),
                    scaleMin = -1.5,
                    scaleMax = 1.5,
                };
                // The two waves of a group go on separate y axes, 0 and 1.
                group.waves[n].yAxis.no = n;
            }
            return group;
        }
    }
}
