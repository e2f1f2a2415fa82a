/*
 * Turns an annotated XML template into C# with the XmlObjectMapping code generator, compiles it in
 * memory and drives the resulting types through dynamic. The shared template is compiled only
 * once, through a Lazy. The quoting tests compile their own templates. The tree test loads a
 * settings file, changes values, checks the change events, saves and reloads, and then clones.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Microsoft.CSharp;
using Xunit;
using XmlObjectMapping;
using XmlObjectMapping.CodeGen;
using XmlObjectMapping.TreeSettings;

namespace XmlObjectMapping.Tests
{
    /// <summary>
    /// The two jobs of XmlObjectMapping as the programs use them: settings classes generated from
    /// an annotated XML template, then a settings tree of those classes loaded, changed, saved
    /// and cloned.
    /// </summary>
    public class SettingsTemplateTests
    {
        /// <summary>
        /// Attributes in the x namespace drive the generation. They name the root class AppSettings
        /// as a tree-settings root, define an enum Mode with Fast and Slow, give Ui its own class
        /// with typed defaults, and declare a string list and a string-to-int dictionary. Single
        /// quotes delimit the XML attributes.
        /// </summary>
        const string Template =
            "<Settings xmlns:x='XmlObjectMapping' x:Namespace='Gen.Test' x:ClassName='AppSettings' x:IsTreeSettingsRoot='true'>" +
            "  <x:EnumDef Name='Mode' Values='Fast,Slow'/>" +
            "  <Ui x:ClassName='UiSettings'>" +
            "    <Width x:Type='Int32' x:DefaultValue='640'/>" +
            "    <Mode x:Type='Mode' x:DefaultValue='Slow'/>" +
            "  </Ui>" +
            "  <Recent x:Type='IList(String)'/>" +
            "  <Colors x:Type='IDictionary(String, Int32)'/>" +
            "</Settings>";

        /// <summary>
        /// A Lazy is thread-safe by default, so the compile runs at most once even if tests using
        /// Generated run in parallel.
        /// </summary>
        static readonly Lazy<Assembly> Generated = new Lazy<Assembly>(() => GenerateAndCompile(Template));

        /// <summary>
        /// The "N" format gives 32 hex digits with no dashes, so each call gets its own file name
        /// in the temp folder.
        /// </summary>
        static string TempFile(string ext) => Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ext);

        static Assembly GenerateAndCompile(string template)
        {
            // The generator reads its template from a path, so the text is written to a temp file
            // and deleted once the code has been generated.
            string templateFile = TempFile(".xml");
            File.WriteAllText(templateFile, template);
            var code = new StringWriter();
            GeneratorBase.CreateCodeGenerator(templateFile, code).GenerateCode();
            File.Delete(templateFile);

            var options = new CompilerParameters { GenerateInMemory = true };
            // The XmlObjectMapping assembly is referenced by the location of TreeSettingsNode, so
            // the generated classes can use its types.
            options.ReferencedAssemblies.AddRange(new[] {
                "System.dll", "System.Core.dll", "System.Xml.dll", "System.Xml.Linq.dll",
                typeof(TreeSettingsNode).Assembly.Location });
            CompilerResults results = new CSharpCodeProvider().CompileAssemblyFromSource(options, code.ToString());
            // Only errors fail the compile, not warnings. Each error's text appears in the
            // assertion message.
            Assert.Empty(results.Errors.Cast<CompilerError>().Where(e => !e.IsWarning).Select(e => e.ToString()));
            return results.CompiledAssembly;
        }

        /// <summary>
        /// Arguments are passed on to the AppSettings constructor. The tree test passes a file path
        /// and reads the settings from that file.
        /// </summary>
        static dynamic NewSettings(params object[] args) =>
            Activator.CreateInstance(Generated.Value.GetType("Gen.Test.AppSettings"), args);

        [Fact]
        public void Template_GeneratesCompilableSettingsClasses()
        {
            Assembly asm = Generated.Value;
            Assert.True(typeof(TreeSettingsNode).IsAssignableFrom(asm.GetType("Gen.Test.UiSettings")));
            Assert.True(asm.GetType("Gen.Test.Mode").IsEnum);
            Assert.True(asm.GetType("Gen.Test.IAppSettings").IsAssignableFrom(asm.GetType("Gen.Test.AppSettings")));

            // Defaults from the template apply to a new tree.
            dynamic settings = NewSettings();
            Assert.Equal(640, (int)settings.Ui.Width);
            Assert.Equal("Slow", settings.Ui.Mode.ToString());
        }

        [Fact]
        public void ListDefaultsWithQuotesCompile()
        {
            // The default list item contains double quotes, which the generated C# must escape in
            // its string literal for the assembly to compile.
            Assembly asm = GenerateAndCompile(
                "<Settings xmlns:x='XmlObjectMapping' x:Namespace='Gen.Quotes' x:ClassName='QuoteSettings' x:IsTreeSettingsRoot='true'>" +
                "  <Names x:Type='IList(String)'><x:Names.DefaultValues><String>say \"hi\"</String></x:Names.DefaultValues></Names>" +
                "</Settings>");
            dynamic settings = Activator.CreateInstance(asm.GetType("Gen.Quotes.QuoteSettings"));
            Assert.Equal("say \"hi\"", ((IList<string>)settings.Names).Single());
        }

        [Fact]
        public void ScalarDefaultsWithQuotesAndBackslashesKeepTheirText()
        {
            // The path has a backslash, the two-character "\n" sequence and double quotes. Double
            // quotes are legal inside the single-quoted XML attribute. Both the tree-root class
            // and the plain ElementAttribute class must return it unchanged.
            const string path = "C:\\new \"a\"";
            Assembly asm = GenerateAndCompile(
                "<Settings xmlns:x='XmlObjectMapping' x:Namespace='Gen.Scalar'>" +
                "  <Tree x:ClassName='TreeSettings' x:IsTreeSettingsRoot='true'><Path x:Type='String' x:DefaultValue='" + path + "'/></Tree>" +
                "  <Plain x:ClassName='PlainSettings' x:ImplicitPropDef='true'><Path x:Type='String' x:XOMAdapterType='ElementAttribute' x:DefaultValue='" + path + "'/></Plain>" +
                "</Settings>");
            Assert.Equal(path, (string)((dynamic)Activator.CreateInstance(asm.GetType("Gen.Scalar.TreeSettings"))).Path);
            Assert.Equal(path, (string)((dynamic)Activator.CreateInstance(asm.GetType("Gen.Scalar.PlainSettings"))).Path);
        }

        [Fact]
        public void SettingsTree_LoadsChangesSavesAndClones()
        {
            string file = TempFile(".xml");
            // The file sets Width to 800 and Mode to Fast, with one recent item and an empty
            // Colors element.
            File.WriteAllText(file,
                "<Settings><Ui><Width Value='800'/><Mode Value='Fast'/></Ui>" +
                "<Recent><String>a.png</String></Recent><Colors/></Settings>");
            try
            {
                dynamic settings = NewSettings(file);
                Assert.Equal(800, (int)settings.Ui.Width);
                Assert.Equal("a.png", ((IList<string>)settings.Recent).Single());

                var paths = new List<string>();
                var changes = new List<SettingChangedEventArgs>();
                ((INotifySettingChanged)settings).SettingChanged += (s, path) => paths.Add(path);
                ((INotifySettingChangedEx)settings).SettingChangedEx += (s, e) => changes.Add(e);

                // Setting the same value twice raises one event. The list add is also reported,
                // but the dictionary write does not appear among the expected paths.
                // SettingChangedEx reports only the width, from 800 to 1024.
                settings.Ui.Width = 1024;
                settings.Ui.Width = 1024;     // same value: no second event
                settings.Recent.Add("b.png");
                settings.Colors["red"] = 255;

                Assert.Equal(new[] { "Ui.Width", "Recent" }, paths);
                Assert.Equal("Ui.Width", changes.Single().PathToLeaf);
                Assert.Equal(800, changes.Single().OldValue);
                Assert.Equal(1024, changes.Single().NewValue);
                Assert.True((bool)settings.IsTreeModified);

                // The file is saved and loaded into a new instance to show that every change,
                // including the Colors entry, was written.
                settings.SaveToFile(file);
                dynamic reloaded = NewSettings(file);
                Assert.Equal(1024, (int)reloaded.Ui.Width);
                Assert.Equal("Fast", reloaded.Ui.Mode.ToString());
                Assert.Equal(new[] { "a.png", "b.png" }, (IEnumerable<string>)reloaded.Recent);
                Assert.Equal(255, (int)reloaded.Colors["red"]);

                // The clone starts with the same values but is independent: setting its width to 1
                // leaves the original at 1024.
                dynamic clone = settings.CloneBranch();
                Assert.Equal(1024, (int)clone.Ui.Width);
                Assert.Equal(2, (int)clone.Recent.Count);
                clone.Ui.Width = 1;
                Assert.Equal(1024, (int)settings.Ui.Width);
            }
            finally
            {
                // The settings file is deleted even if an assertion fails.
                File.Delete(file);
            }
        }
    }
}
