/*
 * Builds the scripter's document skeleton, compiles its full text with ScripterCompiler, and
 * checks the resulting method, error list and error text. CreateDocument fills FSegments with
 * named start and end anchors, so MethodText and the segment lookups only work after it has run.
 * Each test inserts the class name "_1_2", which matches the compiler's "/1/2" path, before
 * compiling.
 */
using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;
using VVVV.PluginInterfaces.V2;
using Xunit;

namespace VVVV.Nodes.Scripter.Tests
{
    public class ScripterCompilerTests
    {
        /// <summary>
        /// Segment name mapped to its start and end anchors; the factory refills it through ref.
        /// </summary>
        private Dictionary<string, Tuple<TextAnchor, TextAnchor>> FSegments = new Dictionary<string, Tuple<TextAnchor, TextAnchor>>();
        private ScripterCompiler FCompiler = new ScripterCompiler("/1/2");

        public ScripterCompilerTests()
        {
            // Makes the assembly that declares ISpread<> referenceable from compiled scripts.
            FCompiler.AddAssembly(typeof(ISpread<>).Assembly.Location);
        }

        // The skeleton with the class name inserted, as ScripterEditor does.
        private TextDocument CreateDocument()
        {
            var document = ScripterDocumentFactory.CreateDocument(ref FSegments);
            // The class name goes at the end anchor of "classDef", giving "public class _1_2".
            document.Insert(FSegments["classDef"].Item2.Offset, "_1_2");
            return document;
        }

        private string MethodText(TextDocument document)
        {
            var method = FSegments["method"];
            // The length is the end offset minus the start offset, and the anchors follow edits,
            // so this reads the current method text.
            return document.GetText(method.Item1.Offset, method.Item2.Offset - method.Item1.Offset);
        }

        [Fact]
        public void SkeletonCompilesToItsDefaultMethod()
        {
            var document = CreateDocument();

            Assert.True(FCompiler.Compile(document.Text, "_1_2"), FCompiler.ErrorText);
            var parameters = FCompiler.Method.GetParameters();
            Assert.Equal(typeof(double), parameters[0].ParameterType);
            Assert.True(parameters[1].IsOut);

            string nl = Environment.NewLine;
            Assert.EndsWith("public class _1_2" + nl + "{" + nl, document.Text.Substring(0, FSegments["method"].Item1.Offset));
            Assert.Equal(nl + "}" + nl, document.Text.Substring(FSegments["method"].Item2.Offset));
            Assert.StartsWith("\tpublic static void Evaluate(", MethodText(document));
        }

        [Fact]
        public void ErrorNamesItsNumberAndLineAndPointsAtTheWrongText()
        {
            var document = CreateDocument();
            var method = FSegments["method"];
            string source = "public static void Evaluate(out double Output) { Output = Inptu; }";
            // As MethodSource sets it.
            document.Replace(method.Item1.Offset, MethodText(document).Length, source, OffsetChangeMappingType.KeepAnchorBeforeInsertion);
            Assert.Equal(source, MethodText(document));

            Assert.False(FCompiler.Compile(document.Text, "_1_2"));
            var error = FCompiler.Errors[0];
            Assert.StartsWith("1 compile error on scripter /1/2:", FCompiler.ErrorText);
            Assert.Contains(error.ErrorNumber + " on line " + error.Line + ":", FCompiler.ErrorText);
            // The error's line and column map straight into document coordinates, so the five
            // characters there are the misspelt identifier.
            Assert.Equal("Inptu", document.GetText(document.GetOffset(error.Line, error.Column), 5));
        }

        [Fact]
        public void ClassWithoutPublicStaticVoidMethodFails()
        {
            // Evaluate returns int rather than void, so no matching method is found.
            Assert.False(FCompiler.Compile("public class C { public static int Evaluate() { return 1; } }", "C"));
            Assert.Equal("Compile error on node /1/2: not public static method found", FCompiler.ErrorText);

            // Compiles, but the class asked for is not there.
            Assert.False(FCompiler.Compile("public class C { public static void Evaluate() { } }", "D"));
        }
    }
}
