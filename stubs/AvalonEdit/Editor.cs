// Plain stand-in for AvalonEdit's editor, rendering, highlighting and completion (AvalonEdit is not
// served here, and this WPF library would outgrow all its callers): it keeps what the node's files
// set and read, draws nothing, and runs only where WPF does.
using System;
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.TextFormatting;
using System.Xml;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.Editing;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Rendering;

namespace ICSharpCode.AvalonEdit
{
    public class TextEditor : Control
    {
        public TextEditor()
        {
            TextArea = new TextArea();
        }

        public event EventHandler TextChanged;

        public bool ShowLineNumbers { get; set; }
        public TextArea TextArea { get; private set; }
        public IHighlightingDefinition SyntaxHighlighting { get; set; }
        public int SelectionStart { get; set; }
        public int SelectionLength { get; set; }

        public string Text
        {
            get { return Document.Text; }
        }

        public TextDocument Document
        {
            get { return TextArea.Document; }
            set
            {
                TextArea.Document = value;
                value.Changed += delegate { if (TextChanged != null) TextChanged(this, EventArgs.Empty); };
            }
        }
    }
}

namespace ICSharpCode.AvalonEdit.Editing
{
    public interface IReadOnlySectionProvider { }

    public class TextSegmentReadOnlySectionProvider<T> : IReadOnlySectionProvider where T : TextSegment
    {
        /// <summary>
        /// The document is ignored and Segments is a plain list, so nothing is read-only in this
        /// stub, whereas AvalonEdit's provider blocks edits inside its segments.
        /// </summary>
        public TextSegmentReadOnlySectionProvider(TextDocument document)
        {
            Segments = new List<T>();
        }

        public ICollection<T> Segments { get; private set; }
    }

    public class Caret
    {
        private int FOffset;

        public event EventHandler PositionChanged;

        public int Offset
        {
            get { return FOffset; }
            set
            {
                if (FOffset == value)
                    return;
                FOffset = value;
                if (PositionChanged != null)
                    PositionChanged(this, EventArgs.Empty);
            }
        }
    }

    public class TextArea
    {
        public TextArea()
        {
            Caret = new Caret();
            TextView = new TextView();
        }

        public event TextCompositionEventHandler TextEntering;
        public event TextCompositionEventHandler TextEntered;

        public Caret Caret { get; private set; }
        public TextView TextView { get; private set; }
        public TextDocument Document { get; set; }
        public IReadOnlySectionProvider ReadOnlySectionProvider { get; set; }
    }
}

namespace ICSharpCode.AvalonEdit.Rendering
{
    public class TextView
    {
        public TextView()
        {
            ElementGenerators = new List<VisualLineElementGenerator>();
            LineTransformers = new List<DocumentColorizingTransformer>();
        }

        public IList<VisualLineElementGenerator> ElementGenerators { get; private set; }
        public IList<DocumentColorizingTransformer> LineTransformers { get; private set; }

        /// <summary>
        /// Redraw and CollapseLines do nothing in this stub; AvalonEdit redraws the view and hides
        /// the given lines.
        /// </summary>
        public void Redraw() { }

        public void CollapseLines(DocumentLine start, DocumentLine end) { }
    }

    public interface ITextRunConstructionContext
    {
        TextDocument Document { get; }
        TextView TextView { get; }
    }

    public class VisualLineElementTextRunProperties
    {
        public void SetBackgroundBrush(Brush brush) { }
    }

    public abstract class VisualLineElement
    {
        protected VisualLineElement(int visualLength, int documentLength)
        {
            TextRunProperties = new VisualLineElementTextRunProperties();
        }

        public VisualLineElementTextRunProperties TextRunProperties { get; private set; }

        public abstract TextRun CreateTextRun(int startVisualColumn, ITextRunConstructionContext context);
    }

    public abstract class VisualLineElementGenerator
    {
        protected ITextRunConstructionContext CurrentContext { get; private set; }

        public abstract VisualLineElement ConstructElement(int offset);

        public abstract int GetFirstInterestedOffset(int startOffset);
    }

    public abstract class DocumentColorizingTransformer
    {
        protected abstract void ColorizeLine(DocumentLine line);

        /// <summary>
        /// The action is never called, so colorizers change nothing here, unlike AvalonEdit, which
        /// applies it to the elements in the range.
        /// </summary>
        protected void ChangeLinePart(int startOffset, int endOffset, Action<VisualLineElement> action) { }
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting
{
    public interface IHighlightingDefinition { }

    public class HighlightingManager
    {
        public static readonly HighlightingManager Instance = new HighlightingManager();
    }
}

namespace ICSharpCode.AvalonEdit.Highlighting.Xshd
{
    public static class HighlightingLoader
    {
        private class Definition : IHighlightingDefinition { }

        public static IHighlightingDefinition Load(XmlReader reader, HighlightingManager manager)
        {
            // The XML is read, so a malformed file still throws, but no rules are built, whereas
            // AvalonEdit turns the definition into highlighting rules.
            new XmlDocument().Load(reader);
            return new Definition();
        }
    }
}

namespace ICSharpCode.AvalonEdit.CodeCompletion
{
    public interface ICompletionData { }

    public class CompletionList
    {
        public CompletionList()
        {
            CompletionData = new List<ICompletionData>();
        }

        public IList<ICompletionData> CompletionData { get; private set; }

        public void RequestInsertion(EventArgs e) { }
    }

    public class CompletionWindow : System.Windows.Window
    {
        public CompletionWindow(TextArea textArea)
        {
            CompletionList = new CompletionList();
        }

        public CompletionList CompletionList { get; private set; }
    }
}
