// Stands in for the maker's MelviRix.Data.Core library part: MarkLVRTParam (LVRT mark parameters) and ColorValue.
namespace MelviRix.Data.Core
{
    public struct ColorValue
    {
        public int A;
        public int R;
        public int G;
        public int B;

        public ColorValue(int a, int r, int g, int b)
        {
            A = a; R = r; G = g; B = b;
        }
    }

    public struct MarkLVRTParam
    {
        public double ceilingPercentageBeforeDrop;
        public double floorPercentageBeforeDrop;
        public double ceilingPercentageWhenDropped;
        public double floorPercentageWhenDropped;
        public double ceilingPercentageAfterRecover;
        public double floorPercentageAfterRecover;
        public double beforeDropDurationMS;
        public double droppingDurationMS;
        public double droppedDurationMS;
        public double risingDurationMS;
        public double afterRecoverDurationMS;
        public bool fillRegion;
        public ColorValue regionColor;

        public static bool operator ==(MarkLVRTParam a, MarkLVRTParam b)
        {
            return a.ceilingPercentageBeforeDrop == b.ceilingPercentageBeforeDrop && a.floorPercentageBeforeDrop == b.floorPercentageBeforeDrop
                && a.ceilingPercentageWhenDropped == b.ceilingPercentageWhenDropped && a.floorPercentageWhenDropped == b.floorPercentageWhenDropped
                && a.ceilingPercentageAfterRecover == b.ceilingPercentageAfterRecover && a.floorPercentageAfterRecover == b.floorPercentageAfterRecover
                && a.beforeDropDurationMS == b.beforeDropDurationMS && a.droppingDurationMS == b.droppingDurationMS && a.droppedDurationMS == b.droppedDurationMS
                && a.risingDurationMS == b.risingDurationMS && a.afterRecoverDurationMS == b.afterRecoverDurationMS
                && a.fillRegion == b.fillRegion && a.regionColor.Equals(b.regionColor);
        }
        public static bool operator !=(MarkLVRTParam a, MarkLVRTParam b) { return !(a == b); }
        public override bool Equals(object obj) { return obj is MarkLVRTParam p && this == p; }
        public override int GetHashCode() { return (ceilingPercentageBeforeDrop, floorPercentageBeforeDrop, droppedDurationMS, regionColor).GetHashCode(); }
    }
}
