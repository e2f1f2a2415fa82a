/*
 * Reads the StandardName entries of BTPOIList.xml in the install folder, only in the BT edition,
 * and caches them in a static list; a missing file or a load error gives an empty sequence.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace EVTARA.FIT.FiberChek.BT
{
	public static class BTUtils
	{
		static List<string> _POIList;

		/// <summary>
		/// Gets a list of POIs for BT. If not in BT, returns empty list.
		/// </summary>
		public static IEnumerable<string> POIList
		{
			get
			{
				if (_POIList == null && FCProEnvironment.IsBTEdition)
				{
					try
					{
						string xmlFile = Path.Combine(FCProCore.App.InstallDirectory, "BTPOIList.xml");

						if (File.Exists(xmlFile))
						{
							XmlDocument xmldoc = new XmlDocument();
							xmldoc.XmlResolver = null;
							xmldoc.Load(xmlFile);

							_POIList = xmldoc.SelectNodes("//StandardName").OfType<XmlElement>().Select(e => e.InnerText).ToList();
						}
					}
					catch (Exception ex)
					{
						FCProCore.Logger.Error(ex);
					}
				}

				// A skipped or failed load leaves the cache null, so the next read tries the file
				// again.
				if (_POIList == null)
					return Enumerable.Empty<string>();
				else
					return _POIList;
			}
		}
	}
}
