// Plain stand-in for SharpDevelop's Dom and NRefactory 4 (not served here; a parser and resolver
// that would outgrow their one caller, ScripterCompletion): the parser reads its reader when
// Parse is called and builds no syntax tree.
using System.IO;

namespace ICSharpCode.NRefactory
{
    public enum SupportedLanguage { CSharp }

    public interface IParser
    {
        bool ParseMethodBodies { get; set; }
        void Parse();
    }

    public static class ParserFactory
    {
        private class Parser : IParser
        {
            private TextReader FReader;

            public Parser(TextReader reader)
            {
                FReader = reader;
            }

            public bool ParseMethodBodies { get; set; }

            public void Parse() { FReader.ReadToEnd(); }
        }

        public static IParser CreateParser(SupportedLanguage language, TextReader reader)
        {
            return new Parser(reader);
        }
    }
}

namespace ICSharpCode.SharpDevelop.Dom
{
    public class LanguageProperties
    {
        public static readonly LanguageProperties CSharp = new LanguageProperties();
    }

    public class ParseInformation { }
}

namespace ICSharpCode.SharpDevelop.Dom.CSharp
{
    public class CSharpExpressionFinder { }
}

namespace ICSharpCode.SharpDevelop.Dom.NRefactoryResolver
{
    public class NRefactoryResolver
    {
        public NRefactoryResolver(LanguageProperties language) { }
    }
}
