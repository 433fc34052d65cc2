/*
 * Plain mutable record of settable values, including a start and end time pair, with no behavior
 * of its own.
 */
using System;

namespace MelviRix.WPF.Controls.Monitor
{
  public class MointerDataInfo
  {
    public int No { get; set; }
    public double Interval { get; set; }
    public bool IsCurrent { get; set; }
    public int DataNum { get; set; }
    public DateTime Start { get; set; }
    public DateTime End { get; set; }
    public int Scale { get; set; }
  }
}
