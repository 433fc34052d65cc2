/*
 * Turns monitor groups and print settings into a list of print pages, then hands them out one at a
 * time. PreparePrintPages works out a data number range for each monitor group that has a panel.
 * It sizes a page from a trial layout pass of that panel and cuts the range into pages for each
 * selected display group. It then numbers the pages and trims them to the printer's page range.
 * SetPrintData stamps file and serial details onto the prepared pages, and GetNextPage and
 * HasMorePage walk through them with one shared cursor. GetPrintTimeRange returns the time span
 * recorded during preparation.
 */
using MelviRix.Data.Core;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Windows;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// 印刷ページ情報の管理クラス
    /// </summary>
    internal class PrintPageManager
    {
        /// <summary>
        /// A single cursor used by GetNextPage/HasMorePage; PreparePrintPages resets it to 0 and
        /// clears printPageList, so a second call starts the pages afresh.
        /// </summary>
        private int pageIndex = 0;
        /// <summary>
        /// Pages stay in preparation order, sorted by monitor group, then display group, then data
        /// number.
        /// </summary>
        private List<PrintPage> printPageList = new List<PrintPage>();
        /// <summary>
        /// UpdatePrintTimeRange fills these and GetPrintTimeRange reads them. They stay at
        /// DateTime.MinValue until pages are prepared with an active group and at least one monitor
        /// group.
        /// </summary>
        DateTime startTime = DateTime.MinValue;
        DateTime endTime = DateTime.MinValue;

        /// <summary>
        /// 印刷情報管理クラスの初期化
        /// </summary>
        public PrintPageManager()
        {
        }

        /// <summary>
        /// 次のページの印刷情報を取得します
        /// </summary>
        public PrintPage GetNextPage()
        {
            // Past the end the result is null, but the cursor still advances, so HasMorePage keeps
            // returning false.
            PrintPage printPage = null;
            if (pageIndex >= 0 && pageIndex < printPageList.Count)
            {
                printPage = printPageList[pageIndex];
            }
            pageIndex++;
            return printPage;
        }

        /// <summary>
        /// まだ残りのページが存在するかどうかをチェックします
        /// </summary>
        public bool HasMorePage()
        {
            return pageIndex < printPageList.Count;
        }

        /// <summary>
        /// 印刷の時間帯を取得する
        /// </summary>
        public void GetPrintTimeRange(out DateTime start,out DateTime end)
        {
            start = startTime;
            end = endTime;
        }

        /// <summary>
        /// 印刷するページの情報を準備する
        /// </summary>
        public void PreparePrintPages(
            PageSettings pageSetting, 
            PrintSetting printSetting, 
            Graphics gr,
            List<WSingleIntervalMonitorPanel>  panels, 
            List<SMonitorGroupInfo> monitorGroups,
            int activeDispGroupNo)
        {
            // index is used only for numbering the pages after they are built.
            int index = 0;
            this.pageIndex = 0;
            printPageList.Clear();
            // panels is indexed in step with monitorGroups. A null entry skips that monitor group.
            for (int i = 0; i < monitorGroups.Count; i++)
            {
                if (panels[i] != null)
                {
                    SMonitorGroupInfo monitorGroupInfo = monitorGroups[i];
                    long startNo = -1;
                    long endNo = -1;

                    // In DisplayRange mode the cursors bound the range. Equal cursors, including
                    // the -1, -1 returned for an unused group, fall back to all data and write
                    // that span into the caller's printSetting. For example, origin 10:00,
                    // interval 0.5 s and 7200 data give an end of 11:00.
                    if (printSetting.RangeType == PrintRangeType.DisplayRange)
                    {
                        GetCursorFromDisplaySetting(monitorGroupInfo.DisplaySetting, activeDispGroupNo, out startNo, out endNo);
                        if (startNo == endNo)
                        {
                            printSetting.Start = monitorGroupInfo.DataProvider.OriginTime;
                            printSetting.End = monitorGroupInfo.DataProvider.OriginTime + TimeSpan.FromSeconds(monitorGroupInfo.DataProvider.Interval * monitorGroupInfo.DataProvider.DataNum);
                            startNo = CalcDataNo(monitorGroupInfo.DataProvider, printSetting.Start);
                            endNo = CalcDataNo(monitorGroupInfo.DataProvider, printSetting.End);
                        }
                    }
                    else
                    {
                        startNo = CalcDataNo(monitorGroupInfo.DataProvider, printSetting.Start);
                        endNo = CalcDataNo(monitorGroupInfo.DataProvider, printSetting.End);
                    }

                    // A start of -1 is treated as data number 0.
                    if (startNo == -1)
                    {
                        startNo = 0;
                    }

                    // A grid time of 0 is passed unless the page type fits the print range.
                    double gridtime = 0;
                    if (printSetting.PageType == PrintPageType.FitPrintRange)
                    {
                        gridtime = printSetting.GridTime;
                    }

                    // Capacity is measured once per monitor group and reused for all of its
                    // display groups.
                    int dataNumCapacity = CalcTrendDataNumCapacity(pageSetting, gr, panels[i], startNo, endNo, gridtime);

                    DisplaySetting setting = monitorGroupInfo.DisplaySetting;
                    if (printSetting.GroupType == PrintGroupType.AllGroupPrintWithName || printSetting.GroupType == PrintGroupType.AllGroupPrintWithNoName)
                    {
                        for (int j = 0; j < setting.groups.Length; j++)
                        {
                            // Bit j of GroupMask selects display group j. For example, a mask of 5
                            // (binary 101) selects groups 0 and 2.
                            long groupMask = ((long)1 << j);
                            if (monitorGroupInfo.DisplaySetting.groups[j].use &&
                                (printSetting.GroupMask & groupMask) > 0 &&
                                DisplaySettingHelper.CheckGroupChannels(monitorGroupInfo.DataProvider, monitorGroupInfo.DisplaySetting, j))
                            {
                                long pageStartNo = startNo;
                                // The do-while always makes at least one page. Each step is
                                // capacity minus 1, so each page starts on the previous page's
                                // last data number. For example, start 0, end 2500 and capacity
                                // 1000 give pages 0–999, 999–1998 and 1998–2500.
                                do
                                {
                                    PrintPage page = new PrintPage()
                                    {
                                        GroupNo = j,
                                        StartNo = pageStartNo,
                                        EndNo = pageStartNo + dataNumCapacity - 1 > endNo ? endNo : pageStartNo + dataNumCapacity - 1,
                                        Info = monitorGroupInfo,
                                        FileName = "",
                                        DeviceSerialNo = ""
                                    };

                                    printPageList.Add(page);
                                    pageStartNo += (dataNumCapacity - 1);
                                } while (pageStartNo < endNo);
                            }
                        }
                    }
                    else
                    {
                        // Other group types print only the active display group, if it is used and
                        // has channels.
                        if (monitorGroupInfo.DisplaySetting.groups[activeDispGroupNo].use && DisplaySettingHelper.CheckGroupChannels(monitorGroupInfo.DataProvider, monitorGroupInfo.DisplaySetting, activeDispGroupNo))
                        {
                            long pageStartNo = startNo;
                            do
                            {
                                PrintPage page = new PrintPage()
                                {
                                    GroupNo = activeDispGroupNo,
                                    StartNo = pageStartNo,
                                    EndNo = pageStartNo + dataNumCapacity - 1 > endNo ? endNo : pageStartNo + dataNumCapacity - 1,
                                    Info = monitorGroupInfo,
                                    FileName = "",
                                    DeviceSerialNo = ""
                                };

                                printPageList.Add(page);
                                pageStartNo += (dataNumCapacity - 1);
                            } while (pageStartNo < endNo);
                        }
                    }
                }
            }

            // The printed time range comes from the first monitor group only.
            if (activeDispGroupNo >= 0 && monitorGroups.Count > 0)
            {
                UpdatePrintTimeRange(printSetting, monitorGroups[0], activeDispGroupNo);
            }

            // Pages are numbered before any trimming, so PageIndex keeps its place in the full
            // list and PageNum stays the full count.
            int pageCount = printPageList.Count;
            index = 0;
            foreach (var page in printPageList)
            {
                page.PageIndex = index++;
                page.PageNum = pageCount;
            }

            // FromPage and ToPage are clamped into the range 1 to pageCount.
            pageSetting.PrinterSettings.MinimumPage = 1;
            pageSetting.PrinterSettings.MaximumPage = pageCount;
            if (pageSetting.PrinterSettings.FromPage < pageSetting.PrinterSettings.MinimumPage || pageSetting.PrinterSettings.FromPage > pageSetting.PrinterSettings.MaximumPage)
            {
                pageSetting.PrinterSettings.FromPage = pageSetting.PrinterSettings.MinimumPage;
            }

            if (pageSetting.PrinterSettings.ToPage < pageSetting.PrinterSettings.MinimumPage || pageSetting.PrinterSettings.ToPage > pageSetting.PrinterSettings.MaximumPage)
            {
                pageSetting.PrinterSettings.ToPage = pageSetting.PrinterSettings.MaximumPage;
            }

            // The tail is removed first so that the head indices stay valid. For example, with 10
            // pages, From 3 and To 5, indices 5–9 go and then indices 0–1 go, leaving pages with
            // PageIndex 2, 3 and 4 and PageNum 10.
            if (pageSetting.PrinterSettings.PrintRange == PrintRange.SomePages)
            {
                if (pageSetting.PrinterSettings.ToPage > 0 && pageSetting.PrinterSettings.ToPage <= pageCount)
                {
                    printPageList.RemoveRange(pageSetting.PrinterSettings.ToPage, pageCount - pageSetting.PrinterSettings.ToPage);
                }

                if (pageSetting.PrinterSettings.FromPage > 0 && pageSetting.PrinterSettings.FromPage <= pageCount)
                {
                    printPageList.RemoveRange(0, pageSetting.PrinterSettings.FromPage - 1);
                }
            }
        }

        /// <summary>
        /// ファイル名の設定
        /// </summary>
        /// <param name="fileNames"> ファイル名 </param>
        /// <param name="deviceSerialNo"> 装置シリアル番号 </param>
        public void SetPrintData(List<string> fileNames, string deviceSerialNo)
        {
            // This must run after PreparePrintPages, because it updates only the pages already in
            // the list.
            foreach (var page in printPageList)
            {
                page.DeviceSerialNo = deviceSerialNo;

                // With several files, the file is picked by the 1-based MonitorGroupNo. With one
                // file, every page uses it. Only the name part of the path is kept.
                if(fileNames.Count > 1 )
                {
                    page.FileName = Path.GetFileName(fileNames[page.Info.MonitorGroupNo - 1]);
                }
                else
                {
                    page.FileName = Path.GetFileName(fileNames[0]);
                }
            }
        }

        /// <summary>
        /// 印刷の時間帯を更新する
        /// </summary>
        /// <param name="printSetting"> 印刷設定 </param>
        /// <param name="monitorGroup"> モニターグループ情報 </param>
        /// <param name="activeDispGroupNo"> データ表示グループ番号 </param>
        private void UpdatePrintTimeRange(PrintSetting printSetting, SMonitorGroupInfo monitorGroup, int activeDispGroupNo)
        {
            // AllData spans the first to the last stored data number. In DisplayRange mode, equal
            // cursors with data present fall back to the same full span. Any other range type
            // copies printSetting's Start and End as they are.
            if (printSetting.RangeType == PrintRangeType.AllData)
            {
                UpdatePrintSettingTimeRange(monitorGroup.DataProvider, monitorGroup.DataProvider.OriginNo, monitorGroup.DataProvider.NextNo - 1);
            }
            else if (printSetting.RangeType == PrintRangeType.DisplayRange)
            {
                long displayRangeStart, displayRangeEnd;
                GetCursorFromDisplaySetting(monitorGroup.DisplaySetting, activeDispGroupNo, out displayRangeStart, out displayRangeEnd);
                if (displayRangeStart == displayRangeEnd && monitorGroup.DataProvider.DataNum > 0)
                {
                    UpdatePrintSettingTimeRange(monitorGroup.DataProvider, monitorGroup.DataProvider.OriginNo, monitorGroup.DataProvider.NextNo - 1);
                }
                else
                {
                    UpdatePrintSettingTimeRange(monitorGroup.DataProvider, displayRangeStart, displayRangeEnd);
                }
            }
            else
            {
                startTime = printSetting.Start;
                endTime = printSetting.End;
            }
        }

        /// <summary>
        /// 余白や用紙サイズから1ページに印刷するデータ数を取得する
        /// </summary>
        /// <param name="pages"> ページ </param>
        /// <param name="gr"> Graphics情報 </param>
        /// <param name="panel"> パネル </param>
        /// <param name="startNo"> 開始データNo </param>
        /// <param name="endNo"> 終了データNo </param>
        /// <param name="gridTime"> 表示時間</param>
        /// <returns>データ数</returns>
        private int CalcTrendDataNumCapacity(PageSettings pages, Graphics gr, WSingleIntervalMonitorPanel panel, long startNo, long endNo, double gridTime)
        {
            // In landscape the paper's height serves as the printable width.
            float xPos = pages.Margins.Left;
            float yPos = pages.Margins.Top;
            float width;
            if (pages.Landscape)
            {
                width = pages.PaperSize.Height - pages.Margins.Left - pages.Margins.Right;
                var height = pages.PaperSize.Width - pages.Margins.Top - pages.Margins.Bottom;
            }
            else
            {
                width = pages.PaperSize.Width - pages.Margins.Left - pages.Margins.Right;
                var height = pages.PaperSize.Height - pages.Margins.Top - pages.Margins.Bottom;
            }
            //印刷する時、モニターと同じく伸縮になります。
            double scaleX = gr.DpiX / 100;
            // PageSettings sizes are in hundredths of an inch, so dividing dpi by 100 gives device
            // pixels per unit. For example, 600 dpi gives a scale of 6.
            double scaleY = gr.DpiY / 100;
            long nextNo = -1;
            // This trial pass lays the panel into the printable width and a band 300 high. The
            // nextNo it returns sets the page capacity.
            panel.Print(gr, (float)scaleX, (float)scaleY, (int)xPos, 0, (int)width, 300, startNo, endNo, gridTime, out nextNo, false);
            // Capacity counts inclusively from startNo to nextNo. For example, startNo 100 and
            // nextNo 1099 give 1000.
            int dataNumCapacity = (int)(nextNo - startNo + 1);

            // Capacity is capped at 200,000,000 data per page.
            if (dataNumCapacity > 200000000)
            {
                dataNumCapacity = 200000000;
            }

            return dataNumCapacity;
        }

        /// <summary>
        /// 表示設定よりカーソルを取得する
        /// </summary>
        /// <param name="setting"> 表示設定 </param>
        /// <param name="groupNo"> データ表示グループ番号 </param>
        /// <param name="cursorA"> カーソルA </param>
        /// <param name="cursorB"> カーソルB </param>
        private static void GetCursorFromDisplaySetting(DisplaySetting setting, int groupNo, out long cursorA, out long cursorB)
        {
            // The cursors come back in ascending order. An unused group gives -1 for both, which
            // callers treat as equal cursors.
            if (setting.groups[groupNo].use)
            {
                cursorA = setting.groups[groupNo].cursorA;
                cursorB = setting.groups[groupNo].cursorB;
                if (cursorA > cursorB)
                {
                    var temp = cursorA;
                    cursorA = cursorB;
                    cursorB = temp;
                }
            }
            else
            {
                cursorA = -1;
                cursorB = -1;
            }
        }

        /// <summary>
        /// データNoの算出
        /// </summary>
        /// <param name="provider"> データプロバイダ </param>
        /// <param name="time">時間</param>
        /// <returns> データNo</returns>
        private static long CalcDataNo(IDataProvider provider, DateTime time)
        {
            long no = -1;
            DateTime dateTime;

            // dateTime receives the time of the last stored data number and serves as the upper
            // bound below.
            provider.GetTime(provider.NextNo - 1, out dateTime);

            // Times before the data, and DateTime.MinValue, clamp to the first data number. Times
            // after the data, and DateTime.MaxValue, clamp to the last. Only times inside the data
            // are looked up.
            if (time == DateTime.MinValue || time < provider.OriginTime)
            {
                no = provider.OriginNo;
            }
            else if (time == DateTime.MaxValue || time > dateTime)
            {
                no = provider.NextNo - 1;
            }
            else
            {
                no = provider.GetDataNo(time);
            }

            return no;
        }

        /// <summary>
        /// 印刷時間帯の更新
        /// </summary>
        /// <param name="provider"> データプロバイダ </param>
        /// <param name="cursorA"> カーソルA </param>
        /// <param name="cursorB"> カーソルB </param>
        private void UpdatePrintSettingTimeRange(IDataProvider provider, long cursorA, long cursorB)
        {
            DateTime time;

            // When there is no data, both ends become OriginTime whatever GetTime returned.
            provider.GetTime(cursorA, out time);

            if (provider.DataNum == 0)
            {
                time = provider.OriginTime;
            }

            this.startTime = time;

            provider.GetTime(cursorB, out time);

            if (provider.DataNum == 0)
            {
                time = provider.OriginTime;
            }

            this.endTime = time;
        }
    }

    /// <summary>
    /// 印刷ページの情報クラス
    /// </summary>
    public class PrintPage
    {
        /// <summary>
        /// モニターグループ情報のプロパティ
        /// </summary>
        public SMonitorGroupInfo Info { get; set; }
        /// <summary>
        /// 先頭データNoのプロパティ
        /// </summary>
        public long StartNo { get; set; }
        /// <summary>
        /// 終了データNoのプロパティ
        /// </summary>
        public long EndNo { get; set; }
        /// <summary>
        /// データ表示グループ番号のプロパティ
        /// </summary>
        public int GroupNo { get; set; }
        /// <summary>
        /// ファイル名
        /// </summary>
        public string FileName { get; set; }
        /// <summary>
        /// 装置シリアル番号
        /// </summary>
        public string DeviceSerialNo { get; set; }
        /// <summary>
        /// ページ番号
        /// </summary>
        public int PageIndex { get; set; }
        /// <summary>
        /// 全ページ数
        /// </summary>
        public int PageNum { get; set; }
    }
}
