// Stand-in for AvalonEdit's document model (AvalonEdit is not served here). Unlike the rest of
// this stand-in it does its real work: text, lines and anchors that move with each change.
using System;
using System.Collections.Generic;
using System.Linq;

namespace ICSharpCode.AvalonEdit.Document
{
    public interface ISegment
    {
        int Offset { get; }
        int Length { get; }
        int EndOffset { get; }
    }

    public enum AnchorMovementType { Default, BeforeInsertion, AfterInsertion }

    public enum OffsetChangeMappingType { Normal, KeepAnchorBeforeInsertion }

    public class TextSegment
    {
        public int StartOffset { get; set; }
        public int EndOffset { get; set; }
    }

    public class TextAnchor
    {
        private TextDocument FDocument;

        internal TextAnchor(TextDocument document, int offset)
        {
            FDocument = document;
            Offset = offset;
        }

        public int Offset { get; internal set; }
        public int Line { get { return FDocument.GetLineByOffset(Offset).LineNumber; } }
        public bool SurviveDeletion { get; set; }
        public AnchorMovementType MovementType { get; set; }
    }

    /// <summary>
    /// One line without its line break; the same object until the document changes.
    /// </summary>
    public class DocumentLine : ISegment
    {
        private List<DocumentLine> FLines;

        internal DocumentLine(List<DocumentLine> lines, int offset, int length)
        {
            FLines = lines;
            LineNumber = lines.Count + 1;
            Offset = offset;
            Length = length;
        }

        public int LineNumber { get; private set; }
        public int Offset { get; private set; }
        public int Length { get; private set; }
        public int EndOffset { get { return Offset + Length; } }
        public DocumentLine NextLine { get { return LineNumber < FLines.Count ? FLines[LineNumber] : null; } }
        public DocumentLine PreviousLine { get { return LineNumber > 1 ? FLines[LineNumber - 2] : null; } }
    }

    public class TextDocument
    {
        private string FText = string.Empty;
        private List<TextAnchor> FAnchors = new List<TextAnchor>();
        private List<DocumentLine> FLines;

        public event EventHandler Changed;

        public string Text
        {
            get { return FText; }
            set { Replace(0, FText.Length, value); }
        }

        public TextAnchor CreateAnchor(int offset)
        {
            var anchor = new TextAnchor(this, offset);
            FAnchors.Add(anchor);
            return anchor;
        }

        public void Insert(int offset, string text)
        {
            Replace(offset, 0, text);
        }

        public void Replace(ISegment segment, string text)
        {
            Replace(segment.Offset, segment.Length, text);
        }

        public void Replace(int offset, int length, string text, OffsetChangeMappingType mapping = OffsetChangeMappingType.Normal)
        {
            FText = FText.Remove(offset, length).Insert(offset, text);
            foreach (var anchor in FAnchors)
            {
                int old = anchor.Offset;
                // Anchors before the change stay; those after it shift; those in the removed text
                // go to the offset, and there only AfterInsertion ones move behind the new text,
                // unless KeepAnchorBeforeInsertion holds the ones that stood at the offset.
                if (old > offset + length)
                    anchor.Offset = old + text.Length - length;
                else if (old >= offset)
                    anchor.Offset = (anchor.MovementType == AnchorMovementType.AfterInsertion &&
                                     !(old == offset && mapping == OffsetChangeMappingType.KeepAnchorBeforeInsertion))
                                    ? offset + text.Length : offset;
            }
            FLines = null;
            if (Changed != null)
                Changed(this, EventArgs.Empty);
        }

        public string GetText(int offset, int length)
        {
            return FText.Substring(offset, length);
        }

        public string GetText(ISegment segment)
        {
            return GetText(segment.Offset, segment.Length);
        }

        private List<DocumentLine> Lines
        {
            get
            {
                if (FLines == null)
                {
                    FLines = new List<DocumentLine>();
                    int start = 0;
                    for (int i = 0; i <= FText.Length; i++)
                    {
                        if (i < FText.Length && FText[i] != '\n' && FText[i] != '\r')
                            continue;
                        FLines.Add(new DocumentLine(FLines, start, i - start));
                        if (i + 1 < FText.Length && FText[i] == '\r' && FText[i + 1] == '\n')
                            i++;
                        start = i + 1;
                    }
                }
                return FLines;
            }
        }

        public DocumentLine GetLineByNumber(int number)
        {
            return Lines[number - 1];
        }

        public DocumentLine GetLineByOffset(int offset)
        {
            return Lines.Last(line => line.Offset <= offset);
        }

        /// <summary>
        /// Line and column are 1-based.
        /// </summary>
        public int GetOffset(int line, int column)
        {
            return GetLineByNumber(line).Offset + column - 1;
        }

        /// <summary>
        /// Groups changes into one undo step in the editor; this model keeps no undo stack.
        /// </summary>
        public IDisposable RunUpdate()
        {
            return new Update();
        }

        private class Update : IDisposable
        {
            public void Dispose() { }
        }
    }
}
