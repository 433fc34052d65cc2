/*
 * A data grid that keeps a list of the touch points currently down on it. On each touch-down it
 * sets the panning mode: with a single touch, panning is turned off so the touch can work with the
 * grid, and with two or more touches, panning in both directions is turned on. Lifting a touch or
 * leaving the grid only removes its id; the panning mode is set again at the next touch-down.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace MelviRix.Wpf.Controls
{
    public class DataGridTouchable : DataGrid
    {
        private List<int> touchIds = new List<int>();
        public DataGridTouchable() : base()
        {

        }

        protected override void OnPreviewTouchDown(TouchEventArgs e)
        {
            EnterTouch(this, e.GetTouchPoint(this).TouchDevice.Id);
            base.OnPreviewTouchDown(e);
        }

        protected override void OnPreviewTouchUp(TouchEventArgs e)
        {
            LeaveTouch(e.GetTouchPoint(this).TouchDevice.Id);
            base.OnPreviewTouchUp(e);
        }

        protected override void OnTouchLeave(TouchEventArgs e)
        {
            LeaveTouch(e.GetTouchPoint(this).TouchDevice.Id);
            base.OnTouchLeave(e);
        }

        private void EnterTouch(DependencyObject element, int id)
        {
            // Duplicate ids are ignored, so one finger counts once.
            if (!touchIds.Contains(id))
            {
                touchIds.Add(id);
            }

            if (element != null)
            {
                //Locking scroll
                if (touchIds.Count > 1)
                {
                    // For example, a first finger gives a count of 1 and no panning, and a second
                    // finger gives a count of 2 and panning both ways.
                    ScrollViewer.SetPanningMode(element, PanningMode.Both);
                }
                else
                {
                    ScrollViewer.SetPanningMode(element, PanningMode.None);
                }
            }
        }

        private void LeaveTouch(int id)
        {
            if (touchIds.Contains(id))
            {
                touchIds.Remove(id);
            }
        }
    }
}
