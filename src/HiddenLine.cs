/*
 * A visual line element one column wide that covers documentLength characters of the document and
 * draws them as a single hidden run.
 */
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows.Media.TextFormatting;

namespace VVVV.Nodes.Scripter
{
    public class HiddenLine : VisualLineElement
    {
        public HiddenLine(int documentLength) : base(1, documentLength)
        {
        }

        public override TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context)
        {
            return new TextHidden(1);
        }
    }
}
