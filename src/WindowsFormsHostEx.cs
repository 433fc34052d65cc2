/*
 * Extends the Windows Forms host with a manual teardown that reads the base class's non-public
 * HostContainerInternal property by reflection, disposes its value when it is IDisposable, then
 * disposes the host.
 */
using System;
using System.Windows.Forms.Integration;

namespace MelviRix.WPF.Controls.Monitor
{
	public class WindowsFormsHostEx : WindowsFormsHost
	{
		public WindowsFormsHostEx()
		{
		}

		public void DisposeManually()
		{
			System.Reflection.PropertyInfo pi = typeof(WindowsFormsHost).GetProperty("HostContainerInternal", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.GetProperty);
			IDisposable id = pi.GetValue(this, null) as IDisposable;
			if (id != null) id.Dispose();

			base.Dispose();
		}
	}
}
