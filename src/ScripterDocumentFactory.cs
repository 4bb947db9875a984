using System;
using System.Collections.Generic;
using ICSharpCode.AvalonEdit.Document;

namespace VVVV.Nodes.Scripter
{
    /// <summary>
    /// Builds the editor's document: a class skeleton around one default method, with the anchors
    /// of its "usings", "classDef", "method" and "end" parts.
    /// </summary>
    internal static class ScripterDocumentFactory
    {
        public static TextDocument CreateDocument(ref Dictionary<string, Tuple<TextAnchor, TextAnchor>> segments)
        {
            string nl = Environment.NewLine;
            string usings = "using System;" + nl + "using System.Collections.Generic;" + nl + "using System.Linq;" + nl +
                "using VVVV.PluginInterfaces.V2;" + nl + nl;
            // classDef ends where the class name goes; the class stands in no namespace.
            string classDef = "public class ";
            string method = "\tpublic static void Evaluate(double Input, out double Output)" + nl + "\t{" + nl +
                "\t\tOutput = Input * 2;" + nl + "\t}";

            var document = new TextDocument();
            document.Text = usings + classDef + nl + "{" + nl + method + nl + "}" + nl;

            int methodStart = usings.Length + classDef.Length + nl.Length + 1 + nl.Length;
            int endStart = methodStart + method.Length + nl.Length;
            segments["usings"] = CreateSegment(document, 0, usings.Length);
            segments["classDef"] = CreateSegment(document, usings.Length, usings.Length + classDef.Length);
            segments["method"] = CreateSegment(document, methodStart, methodStart + method.Length);
            segments["end"] = CreateSegment(document, endStart, endStart + 1);
            // Text typed at the method's end belongs to the method.
            segments["method"].Item2.MovementType = AnchorMovementType.AfterInsertion;
            return document;
        }

        private static Tuple<TextAnchor, TextAnchor> CreateSegment(TextDocument document, int start, int end)
        {
            return Tuple.Create(document.CreateAnchor(start), document.CreateAnchor(end));
        }
    }
}
