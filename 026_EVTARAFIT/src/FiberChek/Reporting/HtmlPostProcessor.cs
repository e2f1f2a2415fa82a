/*
 * Turns an XHTML report body into an interactive HTML report. TransformHtml loads the file and
 * removes placeholder blocks, then adds body load and unload handlers and swaps numbered image and
 * checkbox elements for viewer objects and labelled inputs. It appends a script element holding a
 * marker line and saves the result. It then reads the saved file back as text lines, so the last
 * steps are plain line edits: font styles are rewritten, JSON and debug blocks go after the first
 * meta line, and the marker is replaced by a JavaScript template filled with base64 image data.
 * These text edits rely on the exact indentation that SaveXDoc writes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Linq;

using EVTARA.FIT.DotNetCommons;
using EVTARA.FIT.FiberChek.Reports;

namespace EVTARA.FIT.FiberChek.Reporting {
    public class HtmlPostProcessor
    {
        /// <summary>
        /// XHTML namespace in {uri}local form, so each XName below matches only elements in that
        /// namespace.
        /// </summary>
        static readonly string NS = "{http://www.w3.org/1999/xhtml}";
        static readonly XName BodyXName = XName.Get(NS + "body");
        static readonly XName ImgXName = XName.Get(NS + "img");
        static readonly XName InputXName = XName.Get(NS + "input");
        static readonly XName ObjectXName = XName.Get(NS + "object");
        static readonly XName SpanXName = XName.Get(NS + "span");
        static readonly XName LabelXName = XName.Get(NS + "label");
        static readonly XName ScriptXName = XName.Get(NS + "script");

        /// <summary>
        /// Matches one inline font-family declaration made of word characters and spaces, plus an
        /// optional semicolon. For example, "font-family:Arial;" matches, but "font-family:'Times
        /// New Roman'" does not, because the quote is not a word character.
        /// </summary>
        static readonly Regex FontRegex = new Regex(@"font-family:[\w\s]+;{0,1}");

        /// <summary>
        /// With no options, the default font is used and transparent overlays stay off.
        /// </summary>
        public static void TransformHtml(ReportData reportData, string inPath, string outPath) {
            TransformHtml(reportData, inPath, outPath, null);
        }

        /// <summary>
        /// inPath and outPath may be the same file, because the whole document is loaded before
        /// anything is written.
        /// </summary>
        public static void TransformHtml(ReportData reportData, string inPath, string outPath, ReportOptions options)
        {
            // The root must have an XHTML body child, because every later step works only inside
            // body.
            XElement body = XDocument.Load(inPath).Root.Element(BodyXName);
            // Every "html_delete" block is removed here.
            DoDeletions(body);
            AddBodyEvents(body);
            bool transparentOverlayImage = false;
            if (options != null && options.AuxInfo.GetBool("TransparentOverlayImage")) {
                transparentOverlayImage = true;
            }
            // Count and aspect ratio come from the report data, so the number of Image_n slots
            // matches the base64 arrays written into the script later.
            ProcessImageElements(body, reportData.FiberImages.Count, reportData.FiberImages.AspectRatio, isMPOReport: reportData.ReportType.IsMPOType(), transparentOverlayImage: transparentOverlayImage);
            // The marker sits on its own unindented line after saving, so AddJSONDataAndJavaScript
            // can find a line that starts with "#javascript" and replace it.
            body.Add(new XElement(ScriptXName, "\r\n#javascript\r\n"));
            SaveXDoc(body.Document, outPath);

            // From here on, the output is edited as text lines instead of as XML.
            string[] lines = File.ReadAllLines(outPath);
            FixFonts(lines, options != null ? options.Language.Name : null);
            AddJSONDataAndJavaScript(lines, reportData, transparentOverlayImage);
            File.WriteAllLines(outPath, lines);
        }

        public static void SaveXDoc(XDocument xdoc, string path)
        {
            XmlWriterSettings xws = new XmlWriterSettings();
            xws.Indent = true;
            xws.CloseOutput = true;
            // With four-space indentation, children of head and the script appended to body land
            // at eight spaces, which FixFonts matches literally.
            xws.IndentChars = "    ";
            xws.Encoding = Encoding.UTF8;	// .UTF8 automatically prepends BOM
            XmlWriter writer = XmlWriter.Create(path, xws);
            xdoc.Save(writer);
            // CloseOutput makes this Close also release the file that XmlWriter.Create opened, so
            // the file can be read straight back.
            writer.Close();
        }

        /// <summary>
        /// Removes the parent of each span whose full text, including descendant text, is exactly
        /// "html_delete", at most maxCount times.
        /// </summary>
        public static void DoDeletions(XElement body, int maxCount = int.MaxValue) {
            // Find "delete" tags that contain just plain text and delete parent element
            foreach (XElement del in body.Descendants(SpanXName).Where(e => {
                return e.Value == "html_delete";
            }).Take(maxCount).ToList()) {
                del.Parent.Remove();
            }
        }

        public static void AddBodyEvents(XElement body) {
            body.Add(new XAttribute("onload", "OnLoadTC()"));
            body.Add(new XAttribute("onunload", "OnUnload()"));
        }

        /// <summary>
        /// Collects img elements whose alt is Image_&lt;n&gt; and inputs named
        /// OverlaysCheckbox_&lt;n&gt; into slots indexed by n, then rewires each one. An n of count
        /// or more throws IndexOutOfRangeException. A later element with the same n replaces the
        /// earlier one. The ScratchViewCheckbox input is picked up only for non-MPO reports.
        /// </summary>
        public static void ProcessImageElements(XElement body, int count, ImageAspectRatio aspectRatio, bool isMPOReport, bool transparentOverlayImage) {
            XElement[] imgElements = new XElement[count];
            XElement[] checkboxElements = new XElement[count];
            XElement scratchViewCheckbox = null;
            foreach (XElement e in body.Descendants()) {
                if (e.Name == ImgXName) {
                    string alt = e.GetAttributeValue("alt", "");
                    if (Regex.IsMatch(alt, @"^Image_[0-9]+$")) {
                        // The prefix "Image_" is 6 characters long, so alt "Image_3" gives n = 3.
                        int n = int.Parse(alt.Substring(6));
                        imgElements[n] = e;
                    }
                } else if (e.Name == InputXName) {
                    string name = e.GetAttributeValue("name", "");
                    if (Regex.IsMatch(name, @"^OverlaysCheckbox_[0-9]+$")) {
                        // "OverlaysCheckbox_" is 17 characters long, so "OverlaysCheckbox_2" gives
                        // n = 2.
                        int n = int.Parse(name.Substring(17));
                        checkboxElements[n] = e;
                    } else if (!isMPOReport && name == "ScratchViewCheckbox") {
                        scratchViewCheckbox = e;
                    }
                }
            }
            // Edits start only after the scan, because ProcessImageElement moves elements and
            // would disturb the Descendants enumeration.
            for (int i = 0; i < count; i++) {
                XElement imgTag = imgElements[i];
                if (imgTag != null) {
                    ProcessImageElement(imgTag, i, aspectRatio, transparentOverlayImage);
                }
                XElement checkbox = checkboxElements[i];
                if (checkbox != null) {
                    // The name attribute exists, since the element was matched by it. It is
                    // replaced by an id so that the label's for attribute can point at the
                    // checkbox.
                    checkbox.Attribute("name").Remove();
                    checkbox.SetAttributeValue("id", "OverlaysCheckbox_" + i);
                    checkbox.SetAttributeValue("onclick", String.Format("OnClickOverlaysCheckbox({0}, this.checked)", i));
                    // Only an element directly after the checkbox can become its label. If that
                    // node is text or is not a span, no label is made.
                    XElement n = checkbox.NextNode as XElement;
                    if (n != null && n.Name == SpanXName) {
                        n.Name = LabelXName;
                        // The span must carry a lang attribute. Otherwise Attribute returns null
                        // and Remove throws.
                        n.Attribute("lang").Remove();
                        n.SetAttributeValue("for", "OverlaysCheckbox_" + i);
                    }
                }
            }
            if (scratchViewCheckbox != null) {
                scratchViewCheckbox.Attribute("name").Remove();
                scratchViewCheckbox.SetAttributeValue("id", "ScratchViewCheckbox");
                scratchViewCheckbox.SetAttributeValue("onclick", "OnClickScratchViewCheckbox(this.checked)");
                XElement n = scratchViewCheckbox.NextNode as XElement;
                if (n != null && n.Name == SpanXName) {
                    n.Name = LabelXName;
                    n.Attribute("lang").Remove();
                    n.SetAttributeValue("for", "ScratchViewCheckbox");
                }
            }
        }

        /// <summary>
        /// Wraps one image in viewer markup. The size depends on the aspect ratio: 320x240 by
        /// default, 240x320 for Portrait, and 341x341 for Square.
        /// </summary>
        private static void ProcessImageElement(XElement imgTag, int index, ImageAspectRatio aspectRatio, bool transparentOverlayImage) {
            const string normalWidth = "320";
            const string normalHeight = "240";
            const string portraitWidth = "240";
            const string portraitHeight = "320";
            const string squareWidth_Height = "341";
            string width = normalWidth;
            string height = normalHeight;
            if (aspectRatio == ImageAspectRatio.Portrait) {
                width = portraitWidth;
                height = portraitHeight;
            } else if (aspectRatio == ImageAspectRatio.Square) {
                width = height = squareWidth_Height;
            }

            // Without transparent overlays, the stripped img (id Image_n) goes inside an object
            // with id ImageView_n. That object is appended at the end of the original parent, not
            // at the image's old position.
            if (!transparentOverlayImage) {
                imgTag.Attribute("alt").Remove();
                imgTag.Attribute("src").Remove();
                imgTag.SetAttributeValue("id", "Image_" + index);
                XElement parent = imgTag.Parent;
                imgTag.Remove();
                XElement view = new XElement(ObjectXName);
                view.SetAttributeValue("id", "ImageView_" + index);
                view.SetAttributeValue("name", "FCProImageViewAxCtrl");
                view.SetAttributeValue("classid", "clsid:FBA3277B-2D7B-49F3-9CFA-73CA5C603B29");
                view.SetAttributeValue("width", width);
                view.SetAttributeValue("height", height);
                view.Add(imgTag);
                parent.Add(view);
                return;
            }

            // With transparent overlays, three layers are stacked inside a fixed-size div: the
            // image, a copy of it with id ImageOverlay_n, and the viewer object.
            XElement parentCone = imgTag.Parent;
            imgTag.Attribute("alt").Remove();
            imgTag.Attribute("src").Remove();
            imgTag.SetAttributeValue("id", "Image_" + index);
            imgTag.SetAttributeValue("style", "position:absolute;"); // required for stacking
            imgTag.Remove();
            // The copy constructor clones the img together with its attributes, including the
            // absolute style, so only the id has to change.
            XElement img = new XElement(imgTag);
            img.SetAttributeValue("id", "ImageOverlay_" + index);
            XElement view2 = new XElement(ObjectXName);
            view2.SetAttributeValue("id", "ImageView_" + index);
            view2.SetAttributeValue("name", "FCProImageViewAxCtrl");
            view2.SetAttributeValue("classid", "clsid:FBA3277B-2D7B-49F3-9CFA-73CA5C603B29");
            view2.SetAttributeValue("style", "position:absolute;"); // required for stacking
            view2.SetAttributeValue("width", width);
            view2.SetAttributeValue("height", height);
            XElement div = new XElement(XName.Get(NS + "div"));
            // margin auto centres the box horizontally. For example, Square gives
            // width:341px;height:341px.
            div.SetAttributeValue("style", String.Format("width:{0}px;height:{1}px;margin:0px auto;", width, height));
            div.Add(imgTag);
            div.Add(img);
            div.Add(view2);
            parentCone.Add(div);
        }

        /// <summary>
        /// JSONData and DebugInfo are inserted verbatim as script blocks after the first line that
        /// starts with &lt;meta. Each search starts from the top and finds that same line, so the
        /// final order is meta, JSON, then debug. Blank or absent values, or no meta line, insert
        /// nothing. The filled JavaScript template then replaces the marker line.
        /// </summary>
        public static void AddJSONDataAndJavaScript(string[] lines, ReportData reportData, bool transparentOverlayImage) {
            string jsonData;
            if (reportData.Strings.TryGetValue("JSONData", out jsonData) && !MiscUtils.IsNullOrWhiteSpace(jsonData)) {
                for (int i = 0; i < lines.Length; i++) {
                    if (lines[i].TrimStart().StartsWith("<meta")) {
                        lines[i] += String.Format("\r\n        <script type=\"application/json\" id=\"JSONData\">{0}</script>", jsonData);
                        break;
                    }
                }
            }
            string debugInfo;
            if (reportData.Strings.TryGetValue("DebugInfo", out debugInfo) && !MiscUtils.IsNullOrWhiteSpace(debugInfo)) {
                for (int i = 0; i < lines.Length; i++) {
                    if (lines[i].TrimStart().StartsWith("<meta")) {
                        lines[i] += String.Format("\r\n        <script type=\"text/plain\" id=\"DebugInfo\">\r\n{0}\r\n        </script>", debugInfo);
                        break;
                    }
                }
            }
            // The template is read from the ReportTemplates folder under the install directory.
            // AddDataStrings then fills its placeholder lines in place.
            string[] jsTemplate = File.ReadAllLines(Path.Combine(FCProEnvironment.InstallDirectory, "ReportTemplates", transparentOverlayImage ? "ReportJavaScript2.js" : "ReportJavaScript2.js"));
            AddDataStrings(jsTemplate, reportData);
            string finalJS = string.Join("\r\n", jsTemplate);
            // Searching backwards finds the marker added at the end of body. Only that one line is
            // replaced.
            for (int i = lines.Length - 1; i >= 0; i--) {
                if (lines[i].StartsWith("#javascript")) {
                    lines[i] = finalJS;
                    break;
                }
            }
        }

        /// <summary>
        /// Replaces template lines that equal exactly //images, //overlayImages, //overlayData,
        /// //scratchViewImages or //xmlDataIsland, with no indentation. Each array placeholder
        /// becomes one indented, quoted base64 string per fiber image, joined by a comma and CRLF;
        /// for example, two images give two lines with a comma after the first.
        /// FiberImageData.Empty entries give "". Other // lines are left unchanged.
        /// </summary>
        private static void AddDataStrings(string[] javaScriptTemplate, ReportData reportData) {
            List<string> tmpList = new List<string>();
            for (int i = 0; i < javaScriptTemplate.Length; i++) {
                if (javaScriptTemplate[i].StartsWith("//")) {
                    switch (javaScriptTemplate[i]) {
                        case "//images":
                            tmpList.Clear();
                            foreach (FiberImageData imgData in reportData.FiberImages) {
                                tmpList.Add("    \"" + Convert.ToBase64String(imgData.Image) + "\"");
                            }
                            javaScriptTemplate[i] = string.Join(",\r\n", tmpList);
                            break;
                        case "//overlayImages":
                            tmpList.Clear();
                            foreach (FiberImageData imgData in reportData.FiberImages) {
                                tmpList.Add("    \"" + Convert.ToBase64String(imgData.OverlayImage) + "\"");
                            }
                            javaScriptTemplate[i] = string.Join(",\r\n", tmpList);
                            break;
                        case "//overlayData":
                            tmpList.Clear();
                            foreach (FiberImageData imgData in reportData.FiberImages) {
                                tmpList.Add("    \"" + Convert.ToBase64String(imgData.OverlayData) + "\"");
                            }
                            javaScriptTemplate[i] = string.Join(",\r\n", tmpList);
                            break;
                        case "//scratchViewImages":
                            tmpList.Clear();
                            // MPO reports carry no scratch view, but an empty string is still
                            // written for each fiber so the array has the same length as the
                            // others.
                            if (reportData.ReportType.IsMPOType()) {
                                for (int j = 0; j < reportData.FiberImages.Count; j++) {
                                    tmpList.Add("    \"\"");
                                }
                            } else {
                                foreach (FiberImageData imgData in reportData.FiberImages) {
                                    tmpList.Add("    \"" + Convert.ToBase64String(imgData.ScratchViewImage) + "\"");
                                }
                            }
                            javaScriptTemplate[i] = string.Join(",\r\n", tmpList);
                            break;
                        case "//xmlDataIsland":
                            string xmlDataIsland;
                            // The value goes inside single quotes without escaping. If the key is
                            // absent or null, the placeholder line stays as it is.
                            if (reportData.Strings.TryGetValue("xmlDataIsland", out xmlDataIsland) && xmlDataIsland != null) {
                                javaScriptTemplate[i] = "var sXmlDataIsland = '" + xmlDataIsland + "';";
                            }
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Picks a font for the language code: a default, or a specific font for ja-JP, ko-KR or
        /// zh-CHS; null falls to the default. On style lines, the quoted 'Times New Roman' is
        /// replaced by that font plus Arial and sans-serif. On all other lines, inline font-family
        /// declarations matched by FontRegex are deleted.
        /// </summary>
        private static void FixFonts(string[] lines, string langCode) {
            string fontName = "Calibri";
            switch (langCode) {
                case "ja-JP":
                    fontName = "Meiryo UI";
                    break;
                case "ko-KR":
                    fontName = "Malgun Gothic";
                    break;
                case "zh-CHS":
                    fontName = "Microsoft YaHei";
                    break;
            }
            string newFont = fontName + ", Arial, sans-serif";
            for (int i = 0; i < lines.Length; i++) {
                // The scan stops at the first line with eight spaces followed by <script>. The
                // script TransformHtml appends to body is written this way, so the JavaScript
                // marker after it is never altered.
                if (lines[i].StartsWith("        <script>")) {
                    break;
                } else if (lines[i].StartsWith("        <style")) {
                    lines[i] = lines[i].Replace("'Times New Roman'", newFont);
                } else {
                    lines[i] = FontRegex.Replace(lines[i], "");
                }
            }
        }
    }
}
