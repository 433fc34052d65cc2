// Stands in for the maker's MelviRix.Data.Core library part: print settings (PrintSetting and its range, page and group types).
using System;

namespace MelviRix.Data.Core
{
    public class PrintSetting
    {
        public PrintRangeType RangeType { get; set; }
        // The time range printed for UserRange; the print page manager writes it back for the others.
        public DateTime Start { get; set; }
        public DateTime End { get; set; }
        public PrintPageType PageType { get; set; }
        // Seconds per grid line on a FitPrintRange page.
        public double GridTime { get; set; }
        public PrintGroupType GroupType { get; set; }
        // Bit n selects display group n when all groups are printed.
        public long GroupMask { get; set; }
    }

    public enum PrintRangeType { AllData, DisplayRange, UserRange }

    public enum PrintPageType { OneRecord, FitPrintRange }

    public enum PrintGroupType { ActiveGroup, AllGroupPrintWithName, AllGroupPrintWithNoName }
}
