/*
 * Hosts a WPF image view inside a Windows Forms user control and exposes it to COM as an ActiveX
 * control. The constructor builds an ElementHost and then makes a new FCProImageViewBase its
 * child. The image, overlay and flag properties pass straight through to that view, while the
 * background properties act on the host or the control itself. The registration functions add and
 * remove the "Control" and category subkeys under the class key. Setting an overlay raises a
 * static event, and Dispose detaches the WPF child before disposing the host and view and clearing
 * both fields.
 */
using System;
using System.ComponentModel;
using System.Security.Permissions;
using System.Text;
using System.Windows.Forms;
using System.Windows;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using System.Drawing;
using System.IO;
using EVTARA.FIT.FiberChek.Graphix;
using EVTARA.FIT.FiberChek.UI;

// wpf
using System.Windows.Controls;

namespace EVTARA.FIT.FiberChek.UI
{
    /// <summary>
    /// COM reaches the control by this ProgId and the fixed GUID below; it also implements
    /// IObjectSafety so that a hosting container can ask about scripting safety.
    /// </summary>
    [ProgId("FCProImageViewAxCtrl")]
    //Here we can set a GUID ourselves.  Either use the UUIDTOOL, keep this generated GUID or any other 
    //So here you need to copy the GUID generated from the GUIDGEN.EXE or other as it will be refered to later. 
    [Guid("FBA3277B-2D7B-49F3-9CFA-73CA5C603B29")]
    //Enables making this OCX visible to COM.
    [ComVisible(true),
    PermissionSet(SecurityAction.Demand, Name = "FullTrust")]
    public class FCProImageViewAxCtrl : System.Windows.Forms.UserControl, IObjectSafety
    {
        #region private members and declarations

        /// <summary>
        /// Every image and overlay property reads or writes this view; it is null after Dispose.
        /// </summary>
        FCProImageViewBase wpfImageView;

        private System.ComponentModel.IContainer components;

        private System.Windows.Forms.Integration.ElementHost wpfElementHost;

        /// <summary>
        /// Needed in order for the GUID to be registered with COM.
        /// </summary>
        [ComRegisterFunction()]
        public static void RegisterClass(string key)
        {
            // COM passes the full key path, so the hive prefix is removed to get a path relative
            // to ClassesRoot; the key must already exist there or rk is null.
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            // The empty "Control" subkey marks the class as an ActiveX control for containers.
            rk.CreateSubKey("Control").Close();
            RegistryKey Impl = rk.OpenSubKey("Implemented Categories", true);
            // Two fixed category GUIDs are added under "Implemented Categories", which must
            // already exist under the class key.
            Impl.CreateSubKey("{7DD95801-9882-11CF-9FA9-00AA006C42C4}");
            Impl.CreateSubKey("{7DD95802-9882-11CF-9FA9-00AA006C42C4}");
            Impl.Close();
            rk.Close();
            Console.WriteLine("Registered");
        }

        /// <summary>
        /// Needed for proper COM unregistering
        /// </summary>
        /// <param name="key">Registry key of the class being unregistered</param>
        [ComUnregisterFunction()]
        public static void UnregisterClass(string key)
        {
            StringBuilder sb = new StringBuilder(key);
            sb.Replace(@"HKEY_CLASSES_ROOT\", "");
            RegistryKey rk = Registry.ClassesRoot.OpenSubKey(sb.ToString(), true);
            // With throwOnMissingSubKey set to false, a subkey that is already gone raises no
            // exception, so unregistering twice does not fail.
            rk.DeleteSubKey("Control", false);
            RegistryKey ip = rk.OpenSubKey("InprocServer32", true);
            rk.DeleteSubKey("CodeBase", false);
            rk.Close();
            Console.WriteLine("UnRegistered");
        }

        #region GUI properties
        /// <summary>
        /// Set the background image for the OCX.  This property is write-only and exposed to web client.
        /// </summary>
        [ComVisible(true)]
        public string Background
        {
            set
            {
                // A null or empty string is ignored; text that is not valid Base64 throws a
                // FormatException from Convert.FromBase64String.
                if (value != null && value.Length > 0)
                {
                    // The stream must stay open for the lifetime of the image created from it.
                    MemoryStream ms = new MemoryStream(Convert.FromBase64String(value));
                    // The layout is reset to None before the image is assigned, overriding the
                    // Center layout set in InitializeComponent.
                    this.wpfElementHost.BackgroundImageLayout = ImageLayout.None;
                    this.wpfElementHost.BackgroundImage = System.Drawing.Image.FromStream(ms);
                }
            }
        }

        [ComVisible(true)]
        public string BackgroundColor
        {
            set
            {
                if (value != null && value.Length > 0)
                {
                    // ColorConverter accepts named or hex colours, so "Red" or "#FF0000" both
                    // yield red; text it cannot convert throws and the colour stays as it was.
                    var conv = new System.Drawing.ColorConverter();
                    this.BackColor = (System.Drawing.Color)conv.ConvertFromString(value);
                }
            }
        }

        [ComVisible(true)]
        public string BGImageLayout
        {
            set
            {
                if (value != null && value.Length > 0)
                {
                    try
                    {
                        // Enum.Parse accepts a member name such as "Stretch" or a numeric string
                        // such as "3"; any parse failure is swallowed, leaving the current layout
                        // unchanged.
                        this.wpfElementHost.BackgroundImageLayout = (ImageLayout)Enum.Parse(typeof(ImageLayout), value);
                    }
                    catch { }
                }
            }
        }
        #endregion
        #endregion

        public FCProImageViewAxCtrl()
        {
            // InitializeComponent must run first, because it creates wpfElementHost, which the
            // next lines use.
            InitializeComponent();
            
            wpfImageView = new FCProImageViewBase();
            this.wpfElementHost.Child = wpfImageView;
        }

        #region WPF hosting hack: fix scrollbars on bitmap zoom

        protected override void OnPaint(PaintEventArgs e)
        {
            if (this.wpfImageView != null)
            {
                // Every WinForms paint also invalidates the WPF view so it re-renders; the null
                // check covers paints that arrive after Dispose has cleared the field.
                this.wpfImageView.InvalidateVisual();
            }
            base.OnPaint(e);
        }

        #endregion

        #region public properties
        [ComVisible(true)]
        public string ImageData
        {
            set
            {
                this.wpfImageView.CurrentImageData = value;
            }
            get
            {
                return this.wpfImageView.CurrentImageData;
            }
        }
        /// <summary>
        /// OCX Image Overlay Properties
        /// </summary>
        [ComVisible(true)]
        public string ImageOverlay
        {
            set
            {
                // The handlers run after the overlay is assigned, so they see the new overlay.
                this.wpfImageView.CurrentOverlay = value;

                // The event is static, so a handler added through any instance runs whenever any
                // instance's overlay is set.
                if (OnImageLoaded != null)
                {
                    OnImageLoaded();
                }
            }
            get
            {
                return this.wpfImageView.CurrentOverlay;
            }
        }

        /// <summary>
        /// OCX Image Overlay ON/OFF Properties
        /// </summary>
        [ComVisible(true)]
        public bool ShowOverlays
        {
            set
            {
                this.wpfImageView.ShowOverlays = value;
            }
            get
            {
                return this.wpfImageView.ShowOverlays;
            }
        }

        /// <summary>
        /// OCX focus on mouse enter ON/OFF Properties
        /// </summary>
        [ComVisible(true)]
        public bool SetFocusOnMouseEnter
        {
            set
            {
                this.wpfImageView.SetFocusOnMouseEnter = value;
            }
            get
            {
                return this.wpfImageView.SetFocusOnMouseEnter;
            }
        }

        #endregion

        /// <summary>
        /// Raised only from the ImageOverlay setter, with no arguments and no indication of which
        /// control raised it.
        /// </summary>
        public static event Action OnImageLoaded;

        #region IObjectSafety

        [ComVisible(true)]
        protected override void Dispose(bool disposing)
        {
            if (this.wpfElementHost != null)
            {
                // Only a FrameworkElement child can carry the SizeChanged handler that the host
                // attached.
                var fe = this.wpfElementHost.Child as System.Windows.FrameworkElement;
                if(fe != null)
                {
                    try
                    {
                        // The host's handler is bound by name through reflection; if no such
                        // method exists, CreateDelegate throws and the empty catch skips the
                        // detach.
                        SizeChangedEventHandler DynHandler = (SizeChangedEventHandler)Delegate.CreateDelegate(typeof(SizeChangedEventHandler), this.wpfElementHost, "childFrameworkElement_SizeChanged");
                        fe.SizeChanged -= DynHandler;
                    }
                    catch
                    {
                    }
                }
                // The child is detached before the host is disposed, so the WPF view is no longer
                // parented when it is disposed below.
                this.wpfElementHost.Child = null;
            }

            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);

            if (this.wpfElementHost != null)
            {
                // The host and view are disposed whether or not disposing is true, after
                // base.Dispose has run.
                this.wpfElementHost.Dispose();
                this.wpfElementHost.Parent = null;
            }

            if (this.wpfImageView != null)
            {
                this.wpfImageView.Dispose();
            }

            // Clearing both fields makes a second Dispose call and later OnPaint calls skip their
            // work.
            wpfElementHost = null;
            wpfImageView = null;
        }

        private void FCProImageViewAxCtrl_MouseEnter(object sender,
            EventArgs e)
        {
            // Wired in InitializeComponent; it focuses the view on every mouse enter, whatever the
            // SetFocusOnMouseEnter setting is.
            this.wpfImageView.Focus();
        }

        public int GetInterfaceSafetyOptions(ref Guid riid,
            [Out]out int pdwSupportedOptions, [Out]out int pdwEnabledOptions)
        {
            // Both options are reported as zero for every interface ID, and the call still returns
            // S_OK.
            int Rslt = S_OK;
            // The properties hand their strings to the image and overlay readers, so the control
            // is safe neither for untrusted callers nor for untrusted data on any interface.
            pdwSupportedOptions = 0;
            pdwEnabledOptions = 0;
            return Rslt;
        }

        public int SetInterfaceSafetyOptions(ref Guid riid, int dwOptionSetMask,
            int dwEnabledOptions)
        {
            // Succeeds only if the caller enables none of the options it names: mask 0x3 with
            // enabled 0x1 gives 0x1, so E_FAIL; mask 0x3 with enabled 0 gives S_OK.
            return (dwOptionSetMask & dwEnabledOptions) == 0 ? S_OK : E_FAIL;
        }

        #endregion
        #region private const

        private const int INTERFACESAFE_FOR_UNTRUSTED_CALLER = 0x00000001;

        private const int INTERFACESAFE_FOR_UNTRUSTED_DATA = 0x00000002;

        private const int S_OK = 0;

        /// <summary>
        /// unchecked is needed because 0x80004005 exceeds int.MaxValue, so the constant holds the
        /// negative HRESULT bit pattern.
        /// </summary>
        private const int E_FAIL = unchecked((int)0x80004005);

        #endregion

        #region fixes

        #region some needed los

        /// <summary>
        /// The host fills the control, and layout is suspended while both are configured; the WPF
        /// child is attached later by the constructor.
        /// </summary>
        private void InitializeComponent()
        {
            this.wpfElementHost = new System.Windows.Forms.Integration.ElementHost();
            this.SuspendLayout();
            // 
            // wpfElementHost
            // 
            this.wpfElementHost.BackgroundImageLayout = System.Windows.Forms.ImageLayout.Center;
            this.wpfElementHost.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wpfElementHost.Location = new System.Drawing.Point(0, 0);
            this.wpfElementHost.Name = "wpfElementHost";
            this.wpfElementHost.Size = new System.Drawing.Size(400, 300);
            this.wpfElementHost.TabIndex = 0;
            this.wpfElementHost.Child = null;
            // 
            // FCProImageViewAxCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.BackColor = System.Drawing.Color.Transparent;
            this.Controls.Add(this.wpfElementHost);
            this.Margin = new System.Windows.Forms.Padding(0);
            this.Name = "FCProImageViewAxCtrl";
            this.Size = new System.Drawing.Size(400, 300);
            this.MouseEnter += new System.EventHandler(this.FCProImageViewAxCtrl_MouseEnter);
            this.ResumeLayout(false);
        }

        #endregion



        #endregion
    }
}
