/*
 * Window that restyles its template's close button once the template is applied: a fixed 22-pixel,
 * top-aligned, non-focusable button whose content is an image rotated half a turn.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	class ProfileSummaryWindow : CustomWindow
	{
		public override void OnApplyTemplate()
		{
			base.OnApplyTemplate();
			// Assumes the template defines a Button named PART_CloseButton.
			Button close = GetTemplateChild("PART_CloseButton") as Button;
			close.Style = null;
			close.Margin = new Thickness(0, 2, 6, 2);
			close.Width = close.Height = 22;
			close.VerticalAlignment = VerticalAlignment.Top;
			close.Focusable = false;
			Image img = new Image();
			img.Source = new BitmapImage(new Uri("pack://application:,,,/FiberChekPRO;component/Images/JE_top_right_expand.png"));
			img.StretchDirection = StretchDirection.DownOnly;
			img.LayoutTransform = new RotateTransform(180);
			close.Content = img;
		}
	}
}
