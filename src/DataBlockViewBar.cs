using System;
using System.Windows;
using System.Windows.Media;
using MelviRix.Data.Core;

namespace MelviRix.WPF.Controls.Monitor
{
    /// <summary>
    /// A plain bar whose width stands for the provider's DataNum data numbers; the stretch the
    /// provider holds (OriginNo to NextNo) is drawn filled on it.
    /// </summary>
    public class DataBlockViewBar : FrameworkElement
    {
        private IDataProvider provider;

        public DataBlockViewBar()
        {
            Height = 12;
        }

        public void Setup(IDataProvider provider)
        {
            this.provider = provider;
            UpdateViewBlocks();
        }

        public void UpdateViewBlocks()
        {
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            dc.DrawRectangle(Brushes.LightGray, null, new Rect(0, 0, ActualWidth, ActualHeight));
            if (provider != null && provider.DataNum > 0)
            {
                double left = Math.Max(0, Math.Min(ActualWidth, ActualWidth * provider.OriginNo / provider.DataNum));
                double right = Math.Max(left, Math.Min(ActualWidth, ActualWidth * provider.NextNo / provider.DataNum));
                dc.DrawRectangle(Brushes.SteelBlue, null, new Rect(left, 0, right - left, ActualHeight));
            }
        }
    }
}
