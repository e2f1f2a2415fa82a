/*
 * A Windows Forms control that shows an IWindow's fiber view in one of two ways. If a local WPF
 * element is available, it is placed inside an ElementHost. Otherwise a native window handle is
 * reparented into this control through Win32 SetParent. Attach chooses the path: a WindowWrapper
 * goes straight to the handle route, and the local route falls back to it when GetNewFiberView
 * throws InvalidOperationException. The handle is stored, so OnHandleCreated can reparent it once
 * this control has its own handle, and OnSizeChanged keeps the child sized to match.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace EVTARA.FIT.FiberChek.Automation.Inspection
{
	public class FiberViewControl : Control
	{
		IntPtr _fiberViewHandle;
		bool _isAttached;
		/// <summary>
		/// Static, so any delegate assigned here is shared by every instance. Attach invokes it
		/// with an empty array on each call, even repeated ones, and ignores whatever it throws.
		/// </summary>
		static Action<string[]> _APICall;
		private IContainer components;

		[DllImport("user32.dll", SetLastError=true)]
		static extern IntPtr SetParent(IntPtr hWndChild, IntPtr hWndNewParent);

		[DllImport("user32.dll", SetLastError=true)]
		static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int X, int Y, int cx, int cy, uint uFlags);

		public FiberViewControl()
		{
			InitializeComponent();
		}

		public void Attach( IWindow window )
		{
			if( _APICall != null )
			{
				try
				{
					_APICall( new string[0] );
				}
				catch {}
			}
			// Once either path has set _isAttached, later calls do nothing more.
			if( _isAttached )
				return;

			if( window is Remoting.WindowWrapper )
				AttachRemote( window );
			else
				AttachLocal( window );
		}

		void AttachLocal( IWindow window )
		{
			FrameworkElement fiberView;
			try
			{
				fiberView = window.GetNewFiberView();
			}
			catch( InvalidOperationException )
			{
				// If we can't get a local object, just go with remoting
				AttachRemote( window );
				return;
			}

			ElementHost host = new ElementHost();
			host.Child = fiberView;
			host.Location = new System.Drawing.Point(0,0);
			host.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
			// The size is copied only when it is positive. The four-sided Anchor keeps the host
			// stretched on later resizes.
			if(Width > 0 && Height > 0)
				host.Size = this.Size;

			this.Controls.Add( host );

			_isAttached = true;
		}

		void AttachRemote( IWindow window )
		{
			// Only the first call fetches a handle; after that the stored handle is kept.
			if( _fiberViewHandle == IntPtr.Zero )
			{
				if( window is Remoting.WindowWrapper )
					_fiberViewHandle = ((Remoting.WindowWrapper)window).GetNewFiberViewHandleInternal();
				else
					_fiberViewHandle = window.GetNewFiberViewHandle();

				// Without a handle of our own, the reparenting is deferred to OnHandleCreated,
				// which uses the stored _fiberViewHandle.
				if(IsHandleCreated && _fiberViewHandle != IntPtr.Zero)
				{
					SetParent( _fiberViewHandle, this.Handle );

					// Moves the child to 0,0 at this control's size, skipped while either
					// dimension is zero.
					if(Height > 0 && Width > 0)
						SetWindowPos( _fiberViewHandle, IntPtr.Zero, 0, 0, Width, Height, 0 );
				}
			}

			_isAttached = true;
		}

		protected override void OnHandleCreated(EventArgs e)
		{
			base.OnHandleCreated (e);
			if(_fiberViewHandle != IntPtr.Zero)
			{
				SetParent( _fiberViewHandle, this.Handle );

				if(Height > 0 && Width > 0)
					SetWindowPos( _fiberViewHandle, IntPtr.Zero, 0, 0, Width, Height, 0 );
			}
		}

		protected override void OnSizeChanged(EventArgs e)
		{
			base.OnSizeChanged(e);
			if(_fiberViewHandle != IntPtr.Zero && Height > 0 && Width > 0)
				SetWindowPos( _fiberViewHandle, IntPtr.Zero, 0, 0, Width, Height, 0 );
		}

		protected override void Dispose( bool disposing )
		{
			if( disposing && (components != null) )
			{
				components.Dispose();
			}
			base.Dispose( disposing );
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.ResumeLayout( false );
		}
	}
}
