/*
 * Fills a read-only grid with a profile's per-microscope-type metadata when the window loads. The
 * Loaded handler reads ProfileMetadata, which has to be assigned before the window is shown. It
 * copies three of its lookups into simple Text/Data row objects and hands the list to DataContext
 * for the XAML bindings.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using EVTARA.FIT.FiberChek.Application;
using EVTARA.FIT.FiberChek.Microscopes;
using EVTARA.FIT.FiberChek.Profiles;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.Setup
{
	/// <summary>
	/// Interaction logic for ProfileMetadataViewer.xaml
	/// </summary>
	public partial class ProfileMetadataViewer : CustomWindow
	{
		public ProfileMetadataViewer()
		{
			InitializeComponent();
		}


		public ProfileMetadata ProfileMetadata { get; set; }

		private void this_Loaded(object sender, RoutedEventArgs e)
		{
			List<object> table = new List<object>();
			BoolMetadata pa = new BoolMetadata();
			pa.Data = new bool[10];
			pa.Text = "Is Associated:";
			BoolMetadata pact = new BoolMetadata();
			pact.Data = new bool[10];
			pact.Text = "Is Active:";
			IntMetadata si = new IntMetadata();
			si.Data = new int[10];
			si.Text = "Sort Index:";
			// Indexes 0 through 9 are cast to MicroscopeType, so each row holds one value per type
			// in cast order. All three lookups must answer for every one of those ten values.
			for (int i = 0; i < 10; i++)
			{
				pa.Data[i] = ProfileMetadata.IsAssociated[(MicroscopeType)i];
				pact.Data[i] = ProfileMetadata.IsActive[(MicroscopeType)i];
				si.Data[i] = ProfileMetadata.SortIndex[(MicroscopeType)i];
			}
			table.Add(pa);
			table.Add(pact);
			table.Add(si);
			this.DataContext = table;
		}

		private class IntMetadata
		{
			public string Text { get; set; }
			public int[] Data { get; set; }
		}
		private class BoolMetadata
		{
			public string Text { get; set; }
			public bool[] Data { get; set; }
		}
	}
}
