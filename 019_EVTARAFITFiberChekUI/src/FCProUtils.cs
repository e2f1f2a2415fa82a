using System;
using System.Windows;
using System.Windows.Media;
using SystemColors = System.Windows.SystemParameters;
using EVTARA.FIT.DotNetCommons.WPFUtils;
using System.ComponentModel;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Resources;

namespace EVTARA.FIT.FiberChek.UI
{
    public static class FCProUtils
    {
        public static readonly DependencyProperty ImageSourceProperty =
            DependencyProperty.RegisterAttached("ImageSource", typeof(ImageSource), typeof(FCProUtils),
            new FrameworkPropertyMetadata(null));

        public static ImageSource GetImageSource(DependencyObject d)
        {
            return (ImageSource)d.GetValue(ImageSourceProperty);
        }

        public static void SetImageSource(DependencyObject d, ImageSource value)
        {
            d.SetValue(ImageSourceProperty, value);
        }

        public static readonly DependencyProperty ImageSourceAuxProperty =
           DependencyProperty.RegisterAttached("ImageSourceAux", typeof(ImageSource), typeof(FCProUtils),
           new FrameworkPropertyMetadata(null));

        public static ImageSource GetImageSourceAux(DependencyObject d)
        {
            return (ImageSource)d.GetValue(ImageSourceAuxProperty);
        }

        public static void SetImageSourceAux(DependencyObject d, ImageSource value)
        {
            d.SetValue(ImageSourceAuxProperty, value);
        }

        public static readonly DependencyProperty SourceUriProperty =
            DependencyProperty.RegisterAttached("SourceUri", typeof(Uri), typeof(FCProUtils),
            new FrameworkPropertyMetadata(null));

        public static Uri GetSourceUri(DependencyObject d)
        {
            return (Uri)d.GetValue(SourceUriProperty);
        }

        public static void SetSourceUri(DependencyObject d, Uri value)
        {
            d.SetValue(SourceUriProperty, value);
        }


        public static readonly DependencyProperty ImageStretcherParamsProperty =
            DependencyProperty.RegisterAttached("ImageStretcherParams", typeof(ImageStretcherParams), typeof(FCProUtils),
                new FrameworkPropertyMetadata(
                    new ImageStretcherParams()
                    {
                        NonStretchMargin = new Thickness(0),
                        SourceDPI = 96,
                        SourcePixelSize = new Size(0, 0)
                    },
                    OnImageStretcherParamsChanged));
        
        public static ImageStretcherParams GetImageStretcherParams(DependencyObject d)
        {
            return (ImageStretcherParams)d.GetValue(ImageStretcherParamsProperty);
        }

        public static void SetImageStretcherParams(DependencyObject d, ImageStretcherParams value)
        {
            d.SetValue(ImageStretcherParamsProperty, value);
        }

        private static void OnImageStretcherParamsChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ImageStretcher st = d as ImageStretcher;
            ImageStretcherParams pr = e.NewValue as ImageStretcherParams;

            if (st != null && pr != null)
            {
                st.NonStretchMargin = pr.NonStretchMargin;
                st.SourcePixelSize = pr.SourcePixelSize;
                st.SourceDPI = pr.SourceDPI;
            }
        }

        public static readonly DependencyProperty FrameColorProperty =
            DependencyProperty.RegisterAttached("FrameColor", typeof(FrameColor), typeof(FCProUtils),
            new FrameworkPropertyMetadata(FrameColor.Gray, FrameworkPropertyMetadataOptions.Inherits));

        public static FrameColor GetFrameColor(DependencyObject d)
        {
            return (FrameColor)d.GetValue(FrameColorProperty);
        }

        public static void SetFrameColor(this DependencyObject d, FrameColor value)
        {
            d.SetValue(FrameColorProperty, value);
        }

        public static readonly DependencyProperty ShowBackgroundImageProperty = 
            DependencyProperty.RegisterAttached("ShowBackgroundImage", typeof(bool), typeof(FCProUtils),
                new FrameworkPropertyMetadata(true));

        public static bool GetShowBackgroundImage(DependencyObject d)
        {
            return (bool)d.GetValue(ShowBackgroundImageProperty);
        }

        public static void SetShowBackgroundImage(DependencyObject d, bool value)
        {
            d.SetValue(ShowBackgroundImageProperty, value);
        }

        // Using a DependencyProperty as the backing store for TextHorizontalAlignment.  This enables animation, styling, binding, etc...
        public static readonly DependencyProperty HorizontalAlignmentProperty =
            DependencyProperty.RegisterAttached("HorizontalAlignment", typeof(HorizontalAlignment), typeof(FCProUtils), new FrameworkPropertyMetadata(HorizontalAlignment.Stretch));

        public static HorizontalAlignment GetHorizontalAlignment(DependencyObject d)
        {
            return (HorizontalAlignment)d.GetValue(HorizontalAlignmentProperty);
        }

        public static void SetHorizontalAlignment(DependencyObject d, HorizontalAlignment value)
        {
            d.SetValue(HorizontalAlignmentProperty, value);
        }

        public static readonly DependencyProperty TextWrappingProperty =
            DependencyProperty.RegisterAttached("TextWrapping", typeof(TextWrapping), typeof(FCProUtils),
            new FrameworkPropertyMetadata(TextWrapping.NoWrap));

        public static TextWrapping GetTextWrapping(DependencyObject d)
        {
            return (TextWrapping)d.GetValue(TextWrappingProperty);
        }

        public static void SetTextWrapping(DependencyObject d, TextWrapping value)
        {
            d.SetValue(TextWrappingProperty, value);
        }

        public static readonly DependencyProperty ContentTextStyleProperty =
            DependencyProperty.RegisterAttached("ContentTextStyle", typeof(Style), typeof(FCProUtils),
            new FrameworkPropertyMetadata(null));

        public static Style GetContentTextStyle(DependencyObject d)
        {
            return (Style)d.GetValue(ContentTextStyleProperty);
        }

        public static void SetContentTextStyle(DependencyObject d, Style value)
        {
            d.SetValue(ContentTextStyleProperty, value);
        }


        /// <summary>
        /// Defines a static property that controls the TextBlock's "RelativeLineSpacing" property.
        /// </summary>
        public static readonly DependencyProperty RelativeLineSpacingProperty =
            DependencyProperty.RegisterAttached("RelativeLineSpacing", typeof(double), typeof(FCProUtils),
            new FrameworkPropertyMetadata(1.0));

        /// <summary>
        /// Gets the TextBlock's "RelativeLineSpacing" property.
        /// </summary>
        public static double GetRelativeLineSpacing(DependencyObject d)
        {
            return (double)d.GetValue(RelativeLineSpacingProperty);
        }

        /// <summary>
        /// Sets the TextBlock's "RelativeLineSpacing" property.
        /// </summary>
        public static void SetRelativeLineSpacing(DependencyObject d, double value)
        {
            d.SetValue(RelativeLineSpacingProperty, value);
        }



        public static readonly DependencyProperty DesignerResourcesProperty =
            DependencyProperty.RegisterAttached("DesignerResources", typeof(ResourceDictionary), typeof(FCProUtils),
            new FrameworkPropertyMetadata(null, OnDesignerResourcesChanged));

        public static ResourceDictionary GetDesignerResources(DependencyObject d)
        {
            return (ResourceDictionary)d.GetValue(DesignerResourcesProperty);
        }

        public static void SetDesignerResources(DependencyObject d, ResourceDictionary value)
        {
            d.SetValue(DesignerResourcesProperty, value);
        }

        private static void OnDesignerResourcesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (DesignerProperties.GetIsInDesignMode(d))
            {
                FrameworkElement ctrl = d as FrameworkElement;
                if (ctrl != null)
                    ctrl.Resources.MergedDictionaries.Add(e.NewValue as ResourceDictionary);
            }
        }

        public static readonly DependencyProperty ContentProperty =
            DependencyProperty.RegisterAttached("Content", typeof(object), typeof(FCProUtils),
            new FrameworkPropertyMetadata(null));

        public static object GetContent(DependencyObject d)
        {
            return (object)d.GetValue(ContentProperty);
        }

        public static void SetContent(DependencyObject d, object value)
        {
            d.SetValue(ContentProperty, value);
        }

        public static string FormatInfinity(this double value)
        {
            if (value >= Int32.MaxValue)
            {
                return "∞";
            }
            return value.ToString();
        }

        /// <summary>
        /// Handles the event when a textbox got focus and then select all. This is in here to make WPF
        /// textboxes behave then just like the winforms ones, when it preselects the whole text when it receives
        /// the focus.
        /// </summary>
        public static void OnTextBoxGotFocus(object sender, RoutedEventArgs args)
        {
            var textBox = sender as TextBox;
            if (textBox != null && !textBox.IsReadOnly)
            {
                textBox.Dispatcher.BeginInvoke(new Action(() => textBox.SelectAll()), DispatcherPriority.Background);
            }
        }

        /// <summary>
        /// IsDebugBuild is used to determine whether or not debug UI controls will show in the UI
        /// </summary>
        public static bool IsDebugBuild
        {
            get
            {
                #if DEBUG 
                    return true;
                #else
                    return false;
                #endif
            }
        }
        public static void CmbBx_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Tab)
            {
                Key selItemKey = Key.Down;
                if (e.KeyboardDevice.Modifiers == ModifierKeys.Shift)
                    selItemKey = Key.Up;

                    KeyEventArgs selItemKeyArgs = new KeyEventArgs(e.KeyboardDevice, e.KeyboardDevice.ActiveSource, e.Timestamp, selItemKey);
                    selItemKeyArgs.RoutedEvent = e.RoutedEvent;
                    e.Handled = true;
                    InputManager.Current.ProcessInput(selItemKeyArgs);
            }
        }
    }
}
