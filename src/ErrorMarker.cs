/*
 * Paints a red background over a span of an AvalonEdit document as the editor colorizes each line.
 * The span runs from one anchored offset to another. Because the bounds are anchors, the span
 * follows the same text while the document is edited.
 */
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Rendering;
using System.Windows.Media;

namespace VVVV.Nodes.Scripter
{
    public class ErrorMarker : DocumentColorizingTransformer
    {
        private TextAnchor startAnchor;
        private TextAnchor endAnchor;
        private string message;

        public ErrorMarker(TextDocument document, int startOffset, int endOffset, string errorMessage)
        {
            startAnchor = document.CreateAnchor(startOffset);
            startAnchor.SurviveDeletion = true;
            
            endAnchor = document.CreateAnchor(endOffset);
            // Text inserted exactly at the end offset lands inside the span. SurviveDeletion keeps
            // both anchors valid when text around them is removed.
            endAnchor.MovementType = AnchorMovementType.AfterInsertion;
            endAnchor.SurviveDeletion = true;

            message = errorMessage;
        }
        
        protected override void ColorizeLine(DocumentLine line)
        {
            if (line.Length == 0) return;
            if (line.EndOffset < startAnchor.Offset || line.Offset > endAnchor.Offset) return;

            // The span is clipped to this line. For example, a line covering 100–140 and a span of
            // 120–200 colours 120–140.
            int start = (line.Offset > startAnchor.Offset) ? line.Offset : startAnchor.Offset;
            int end = (endAnchor.Offset > line.EndOffset) ? line.EndOffset : endAnchor.Offset;
            
            ChangeLinePart(start, end, (VisualLineElement element) =>
                {
                    element.TextRunProperties.SetBackgroundBrush(Brushes.Red);
                }
            );
        }
   }
}
