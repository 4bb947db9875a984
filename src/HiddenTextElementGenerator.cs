using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;

namespace VVVV.Nodes.Scripter
{
    public class HiddenTextElementGenerator : VisualLineElementGenerator
    {
        private TextAnchor startAnchor;
        private TextAnchor endAnchor;
        private bool isHidden;

        public HiddenTextElementGenerator(TextAnchor start, TextAnchor end)
        {
            startAnchor = start;
            endAnchor = end;
            isHidden = false;
        }

        public override VisualLineElement ConstructElement(int offset)
        {
            DocumentLine startLine = CurrentContext.Document.GetLineByNumber(startAnchor.Line);
            DocumentLine endLine = CurrentContext.Document.GetLineByNumber(endAnchor.Line);

            // The isHidden flag makes CollapseLines run only on the first call for this generator.
            if (!isHidden)
            {
                CurrentContext.TextView.CollapseLines(startLine, endLine);
                isHidden = true;
            }

            // The length runs from the offset handed in to the end anchor, so the element covers
            // everything up to it.
            return new HiddenLine(endAnchor.Offset - offset);
        }

        public override int GetFirstInterestedOffset(int startOffset)
        {
            if (CurrentContext.Document.GetLineByOffset(startAnchor.Offset).LineNumber == 1 &&
                CurrentContext.Document.GetLineByOffset(startOffset).LineNumber == 1)
                return startOffset;

            if (CurrentContext.Document.GetLineByOffset(startOffset) ==
                CurrentContext.Document.GetLineByOffset(startAnchor.Offset).PreviousLine)
                return CurrentContext.Document.GetLineByOffset(startOffset).EndOffset;

            return -1;
        }
    }
}
