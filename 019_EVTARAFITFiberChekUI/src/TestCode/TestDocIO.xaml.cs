/*
 * Provides a test window for trying report generation and Word document processing against a file
 * named in a text box. Buttons run sample report routines. The private tests load the chosen file
 * into memory, then list its entities, replace angle-bracket tokens, print picture sizes, or drop
 * paragraphs and save a copy beside it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Microsoft.Win32;
using Syncfusion.DocIO.DLS;
using EVTARA.FIT.FiberChek.Reporting;
using EVTARA.FIT.DotNetCommons;
using System.IO;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.FiberChek.UI.TestCode
{
	/// <summary>
	/// Interaction logic for TestDocIO.xaml
	/// </summary>
	public partial class TestDocIO : Window
	{
		public TestDocIO()
		{
			this.InitializeComponent();
		}

		void chooseFileBtn_Click(object sender, RoutedEventArgs e)
		{
			var dlg = new OpenFileDialog();
			if (dlg.ShowDialog() == true)
			{
				_inFileBox.Text = dlg.FileName;
			}
		}

		void inFileBox_TextChanged(object sender, TextChangedEventArgs e)
		{
		}

		void FormatXmlDoc(string xmlFilePath)
		{
			// The whole file is read into memory before the writer opens the same path, which lets
			// it be rewritten in place; CloseOutput makes writer.Close release the file.
			var doc = XDocument.Load(xmlFilePath);
			var settings = new XmlWriterSettings();
			settings.Indent = true;
			settings.CloseOutput = true;
			settings.IndentChars = "    ";
			settings.Encoding = System.Text.Encoding.UTF8;
			var writer = XmlWriter.Create(xmlFilePath, settings);
			doc.Save(writer);
			writer.Close();
		}
 
		void testBtn1_Click(object sender, RoutedEventArgs e)
		{
			ReportingTests.GenerateSampleSingleFiberReport(ReportFormat.Html);
		}

		// list document entities
		void Test1()
		{
			// Reading all bytes into a memory stream means the input file is not held open while
			// the document is used.
			using (var memStream = new MemoryStream(MiscUtils.FileReadAllBytes(_inFileBox.Text)))
			{
				foreach (var entity in new WordDocument(memStream).Descendants())
				{
					Console.Write(">>> " + entity.EntityType);
					if (entity is WTextRange)
						Console.Write(" : " + ((WTextRange)entity).Text);
					Console.WriteLine(); 
				}
			}
		}

		// test text replacement
		void Test2()
		{
			var replacements = new Dictionary<string, string>()
			                   	{
			                   		{"one", "1"},
									{"company", "Example Corp"},
									{"location", "Springfield"}
			                   	};
			using (var memStream = new MemoryStream(MiscUtils.FileReadAllBytes(_inFileBox.Text)))
			{
				var doc = new WordDocument(memStream);
				DoReplacements(doc, replacements);
				// Path.ChangeExtension turns "report.docx" into "report.out.docx", so the input
				// file is left untouched.
				doc.Save(Path.ChangeExtension(_inFileBox.Text, ".out.docx"));
			}
		}

		void DoReplacements(WordDocument doc, IDictionary<string,string> replacements)
		{
			// Matches a name in angle brackets made of word characters and hyphens, such as
			// "<location>". Each text range is scanned on its own, so a token split across ranges
			// is not found.
			var regex = new Regex(@"(?<match><[\w\d_-]+>)");
			foreach (var wordRange in doc.Descendants().OfType<WTextRange>())
			{
				bool match = false;
				string newText = regex.Replace(wordRange.Text, m =>
				{
					if (m.Value.Length > 2)
					{
						var token = m.Value.Substring(1, m.Value.Length - 2);
						string replacementText;
						// Unknown tokens and null values leave the bracketed text as it was: "Meet
						// at <location> <x>" becomes "Meet at Springfield <x>".
						if (replacements.TryGetValue(token, out replacementText)
							&& replacementText != null)
						{
							match = true;
							return replacementText;
						}
					}
					return m.Value;
				});
				// Text is written back only when something was replaced, so ranges without a known
				// token stay unmodified.
				if (match)
				{
					wordRange.Text = newText;
					Console.WriteLine(">>> " + newText);
				}
			}
		}

		// test image access
		void Test3()
		{
			using (var memStream = new MemoryStream(MiscUtils.FileReadAllBytes(_inFileBox.Text)))
			{
				var doc = new WordDocument(memStream);
				foreach (var pic in doc.Descendants().OfType<WPicture>())
				{
					Console.WriteLine(">>> {0:f2}, {1:f2} - {2:f2}, {3:f2}", pic.Width, pic.Height, pic.WidthScale, pic.HeightScale);
				}
			}
		}

		void Test4()
		{
			using (var memStream = new MemoryStream(MiscUtils.FileReadAllBytes(_inFileBox.Text)))
			{
				var doc = new WordDocument(memStream);
				// The list is built first so removing paragraphs does not alter the sequence being
				// looped over; a paragraph is removed when any text range in it is exactly
				// "Delete".
				var paraList = doc.Descendants().OfType<WParagraph>().ToList();
				foreach (var para in paraList)
				{
					if (para.Descendants().OfType<WTextRange>().Any(r => r.Text == "Delete"))
						((ICompositeEntity)para.Owner).ChildEntities.Remove(para);
				}
				doc.Save(Path.ChangeExtension(_inFileBox.Text, ".out.docx"));
			}
		}

		void testBtn2_Click(object sender, RoutedEventArgs e)
		{
			ReportingTests.TransformSampleHtml();
		}

		void testBtn3_Click(object sender, RoutedEventArgs e)
		{
			ReportingTests.GenerateSampleP5000iReport();
		}
	}
}
