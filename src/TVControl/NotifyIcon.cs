/*
 * Puts an icon in the Windows CE shell tray and reports taps on it. A hidden IconMessageWindow
 * supplies the window handle passed to Shell_NotifyIcon. It also receives the tray callback
 * message and raises Click when a left-button release arrives for this icon's id. Add, Modify and
 * Remove all build the same NotifyIconData and differ only in the action code.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using Microsoft.WindowsCE.Forms;

namespace TVControl
{
	public class NotifyIcon
	{
		internal const int WmLButtonUp = 513;
		internal const int WmTrayCallback = 3025;
		internal const int NimAdd = 0;
		internal const int NimModify = 1;
		internal const int NimDelete = 2;
		private const int NIF_MESSAGE = 1;
		private const int NIF_ICON = 2;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		internal struct NotifyIconData
		{
			internal int cbSize;
			internal IntPtr hWnd;
			internal uint IconId;
			internal uint Flags;
			internal uint CallbackMessage;
			internal IntPtr IconHandle;
			/// <summary>
			/// Tip is marshalled inline as a fixed 64-character Unicode buffer, so Marshal.SizeOf
			/// in UpdateIcon includes it in cbSize.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 64)]
			internal string Tip;
		}

		internal class IconMessageWindow : MessageWindow
		{
			private int id;
			private NotifyIcon parent;

			public IconMessageWindow(NotifyIcon parent)
			{
				this.parent = parent;
			}

			public void SetIconId(int value)
			{
				id = value;
			}

			protected override void WndProc(ref Message m)
			{
				// For the tray callback, WParam carries the icon id and LParam the mouse message,
				// so only a left-button release on this icon fires Click.
				if (m.Msg == WmTrayCallback && (int)m.LParam == WmLButtonUp && (int)m.WParam == id && parent.hClickEvent != null)
				{
					parent.hClickEvent(parent, null);
				}
			}
		}

		[DllImport("coredll.dll")]
		internal static extern int Shell_NotifyIcon(int dwMessage, ref NotifyIconData lpData);

		[DllImport("coredll.dll")]
		internal static extern int SetForegroundWindow(IntPtr hWnd);

		[DllImport("coredll.dll")]
		internal static extern int ShowWindow(IntPtr hWnd, int nCmdShow);

		[DllImport("coredll.dll")]
		internal static extern IntPtr GetFocus();

		private EventHandler hClickEvent;

		public event EventHandler Click
		{
			// Synchronized makes add and remove lock the instance, so concurrent subscriptions
			// cannot overwrite each other's combined delegate.
			[MethodImpl(MethodImplOptions.Synchronized)]
			add
			{
				hClickEvent = (EventHandler)Delegate.Combine(hClickEvent, value);
			}
			[MethodImpl(MethodImplOptions.Synchronized)]
			remove
			{
				hClickEvent = (EventHandler)Delegate.Remove(hClickEvent, value);
			}
		}

		private int iconId = 5000;

		private IconMessageWindow messageWindow;

		public NotifyIcon()
		{
			messageWindow = new IconMessageWindow(this);
			messageWindow.SetIconId(iconId);
		}

		public void Add(IntPtr hIcon)
		{
			UpdateIcon(messageWindow.Hwnd, NimAdd, (uint)iconId, hIcon);
		}

		public void Remove()
		{
			UpdateIcon(messageWindow.Hwnd, NimDelete, (uint)iconId, IntPtr.Zero);
		}

		public void Modify(IntPtr hIcon)
		{
			UpdateIcon(messageWindow.Hwnd, NimModify, (uint)iconId, hIcon);
		}

		private void UpdateIcon(IntPtr hWnd, int action, uint id, IntPtr hIcon)
		{
			NotifyIconData nid = default(NotifyIconData);
			nid.cbSize = Marshal.SizeOf(nid);
			nid.IconHandle = hIcon;
			nid.hWnd = hWnd;
			nid.CallbackMessage = 3025u;
			// 3 combines NIF_MESSAGE (1) and NIF_ICON (2), marking both the callback message and
			// the icon handle as valid.
			nid.Flags = 3u;
			nid.IconId = id;
			Shell_NotifyIcon(action, ref nid);
		}
	}
}
