/*
 * Hosts a generated C# source document in an AvalonEdit editor and lets the user edit only one
 * method body inside it. The constructor gets the document and a dictionary of named anchor pairs
 * from ScripterDocumentFactory. It then inserts the node path after the class definition, hides
 * and locks the surrounding skeleton, and keeps the caret inside the method range. Any text change
 * sets a flag that callers read and reset through NeedsCompile. Compile errors are drawn by
 * SetErrors as line transformers and removed by ClearErrors, so callers should clear before
 * setting again or markers pile up.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.CodeDom.Compiler;
using System.IO;
using System.Xml;
using System.Windows.Input;
using System.Windows.Media;
using System.Reflection;
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.Highlighting;
using ICSharpCode.AvalonEdit.Highlighting.Xshd;
using ICSharpCode.AvalonEdit.Document;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.AvalonEdit.Rendering;
using ICSharpCode.AvalonEdit.Editing;

using ICSharpCode.SharpDevelop.Dom;
using ICSharpCode.NRefactory;
using ICSharpCode.SharpDevelop.Dom.CSharp;

using VVVV.PluginInterfaces.V2;

namespace VVVV.Nodes.Scripter
{
	class ScripterEditor
	{
		TextEditor FEditor;
		double defaultFontSize;
		bool FTextChanged;
		
		/// <summary>
		/// Maps the names "usings", "classDef", "method" and "end" to start/end anchors; anchors
		/// move with edits, so these offsets stay valid while the user types.
		/// </summary>
		Dictionary<string, Tuple<TextAnchor, TextAnchor>> FSegments;
		private Dictionary<string, RoutedCommand> FCommands;
		private List<ErrorMarker> FErrorMarkers;
		private ScripterCompletion FCompletion;

		public TextEditor Editor
		{
			get { return FEditor; }
		}
		
		public string Text
		{
			get { return FEditor.Text; }
		}
		
		public bool NeedsCompile
		{
			get { return FTextChanged; }
			set { FTextChanged = value; }
		}

		public Dictionary<string, RoutedCommand> Commands
		{
			get { return FCommands; }
		}

		public CommandBindingCollection CommandBindings
		{
			get { return FEditor.CommandBindings; }
		}

		public string MethodSource
		{
			get { 
				// The length is the end anchor minus the start anchor, so this returns exactly the
				// editable method range.
				return FEditor.Document.GetText(FSegments["method"].Item1.Offset, FSegments["method"].Item2.Offset - FSegments["method"].Item1.Offset);
			}
			set {
				// Only MethodSource.TrimEnd().Length characters are replaced; for a body of
				// "x();\n  " that is 4 characters, so trailing whitespace before the end anchor
				// survives. KeepAnchorBeforeInsertion keeps anchors at the insert point in front
				// of the new text.
				FEditor.Document.Replace(FSegments["method"].Item1.Offset, MethodSource.TrimEnd().Length, value, OffsetChangeMappingType.KeepAnchorBeforeInsertion);
			}
		}
		
		public ScripterEditor(string nodePath)
		{
			FEditor = new TextEditor();
			FEditor.ShowLineNumbers = true;
			defaultFontSize = FEditor.FontSize;
			// The handler is attached before the node path insert below, so that insert also
			// raises the flag and a new editor starts out needing a compile.
			FEditor.TextChanged += delegate { FTextChanged = true; };
			
			var dir = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			// The .xshd file must sit in a thirdparty folder next to the executing assembly, and
			// ApplyTheme needs a Default element with color and bgcolor attributes.
			ApplyTheme(dir + @"\thirdparty\CSharp-Mode.xshd");
			
			//create shortcuts
			FCommands = new Dictionary<string, RoutedCommand>();
			CreateShortcuts();

			//populate text editor with document
			FSegments = new Dictionary<string, Tuple<TextAnchor, TextAnchor>>();
			// The factory fills FSegments by ref; every key looked up in this class must be
			// present or the indexer throws KeyNotFoundException.
			FEditor.Document = ScripterDocumentFactory.CreateDocument(ref FSegments);
			// The node path goes at the end anchor of classDef, which places it after the fixed
			// class definition text.
			FEditor.Document.Insert(FSegments["classDef"].Item2.Offset, nodePath);
			FCompletion = new ScripterCompletion(FEditor);
			
			//hide semi-readonlysegments
			HideSkeleton();
			// The caret starts at the method start so the first keystroke lands in the editable
			// body.
			FEditor.TextArea.Caret.Offset = FSegments["method"].Item1.Offset;
			FEditor.TextArea.Caret.PositionChanged += Caret_PositionChanged;
			
			//init error marker
			FErrorMarkers = new List<ErrorMarker>();
		}
		
		/// <summary>
		/// Pulls the caret back into the method range after every move; with the method at offsets
		/// 120 to 300, a click at 10 moves the caret to 120 and a click at 400 moves it to 300.
		/// </summary>
		void Caret_PositionChanged(object sender, EventArgs e)
		{
			if (FEditor.TextArea.Caret.Offset > FSegments["method"].Item2.Offset)
				FEditor.TextArea.Caret.Offset = FSegments["method"].Item2.Offset;
			if (FEditor.TextArea.Caret.Offset < FSegments["method"].Item1.Offset)
				FEditor.TextArea.Caret.Offset = FSegments["method"].Item1.Offset;
		}
		
		/// <summary>
		/// Reads the file twice, once for the highlighting rules and once as plain XML to get the
		/// default foreground and background colors.
		/// </summary>
		private void ApplyTheme(string xshd)
		{
			using (XmlReader reader = XmlReader.Create(xshd))
			{
				IHighlightingDefinition highlightingDefinition = HighlightingLoader.Load(reader, HighlightingManager.Instance);
				FEditor.SyntaxHighlighting = highlightingDefinition;
			}
			
			//get colors from highlighting definition
			using (XmlReader reader = XmlReader.Create(xshd))
			{
				var xmlDoc = new XmlDocument();
				xmlDoc.Load(reader);
				
				string foreground = xmlDoc.SelectSingleNode("//Default/@color").Value;
				string background = xmlDoc.SelectSingleNode("//Default/@bgcolor").Value;
				
				var converter = new BrushConverter();
				FEditor.Foreground = (Brush)converter.ConvertFromString(foreground);
				FEditor.Background = (Brush)converter.ConvertFromString(background);
			}
		}
		
		/// <summary>
		/// Only the zoom and comment commands get handlers here; Save, InAWindow, InABox and Hidden
		/// are only stored in FCommands, keyed by name, for the owner to bind.
		/// </summary>
		void CreateShortcuts()
		{
			//zoom to original
			KeyGesture zoomResetGesture = new KeyGesture(Key.D0, ModifierKeys.Control);
			var zoomReset = new RoutedCommand("ZoomReset", typeof(TextEditor), new InputGestureCollection() { zoomResetGesture });
			// Dictionary.Add throws on a duplicate name, so every command name here must be
			// unique.
			FCommands.Add(zoomReset.Name, zoomReset);

			//zoom in
			KeyGesture zoomInGesture = new KeyGesture(Key.OemPlus, ModifierKeys.Control);
			var zoomIn = new RoutedCommand("ZoomIn", typeof(TextEditor), new InputGestureCollection() { zoomInGesture });
			FCommands.Add(zoomIn.Name, zoomIn);

			//zoom out
			KeyGesture zoomOutGesture = new KeyGesture(Key.OemMinus, ModifierKeys.Control);
			var zoomOut = new RoutedCommand("ZoomOut", typeof(TextEditor), new InputGestureCollection() { zoomOutGesture });
			FCommands.Add(zoomOut.Name, zoomOut);
			
			//comment
			KeyGesture commentGesture = new KeyGesture(Key.Oem2, ModifierKeys.Control);
			var comment = new RoutedCommand("Comment", typeof(TextEditor), new InputGestureCollection() { commentGesture });
			FCommands.Add(comment.Name, comment);
			
			FEditor.CommandBindings.Add(new CommandBinding(zoomReset, delegate{ FEditor.FontSize = defaultFontSize; }));
			// Zoom steps change the font size by one point per press, and zoom out stops before the
			// size would reach zero; reset returns to the size captured at construction.
			FEditor.CommandBindings.Add(new CommandBinding(zoomIn, delegate{ FEditor.FontSize++; }));
			FEditor.CommandBindings.Add(new CommandBinding(zoomOut, delegate{ if (FEditor.FontSize > 1) FEditor.FontSize--; }));
			FEditor.CommandBindings.Add(new CommandBinding(comment, commentHandler));

			//save
			KeyGesture saveGesture = new KeyGesture(Key.S, ModifierKeys.Control);
			var save = new RoutedCommand("Save", typeof(TextEditor), new InputGestureCollection() { saveGesture });
			FCommands.Add(save.Name, save);
			
			//statemodes
			KeyGesture inAWindowGesture = new KeyGesture(Key.D1, ModifierKeys.Alt);
			var inAWindow = new RoutedCommand("InAWindow", typeof(TextEditor), new InputGestureCollection() { inAWindowGesture });
			FCommands.Add(inAWindow.Name, inAWindow);
			
			KeyGesture inABoxGesture = new KeyGesture(Key.D2, ModifierKeys.Alt);
			var inABox = new RoutedCommand("InABox", typeof(TextEditor), new InputGestureCollection() { inABoxGesture });
			FCommands.Add(inABox.Name, inABox);
			
			KeyGesture hiddenGesture = new KeyGesture(Key.D3, ModifierKeys.Alt);
			var hidden = new RoutedCommand("Hidden", typeof(TextEditor), new InputGestureCollection() { hiddenGesture });
			FCommands.Add(hidden.Name, hidden);
			
		}
		
		/// <summary>
		/// Toggles line comments over all lines touched by the selection, whether or not they are
		/// fully selected.
		/// </summary>
		private void commentHandler(object sender, ExecutedRoutedEventArgs e)
		{
			var document = FEditor.Document;
			DocumentLine lineStart = document.GetLineByOffset(FEditor.SelectionStart);
			DocumentLine lineEnd = document.GetLineByOffset(FEditor.SelectionStart + FEditor.SelectionLength);
			// Stepping one line past the selection end makes the loops below include the last
			// selected line; on the document's last line NextLine is null, and the loops run until
			// line becomes null.
			lineEnd = lineEnd.NextLine;
			
			bool uncomment = true;
			
			for (var line = lineStart; line != lineEnd; line = line.NextLine)
			{
				string lineText = document.GetText(line);
				// A single line that does not start with // after trimming switches the whole
				// block to commenting.
				if (!lineText.Trim().StartsWith("//"))
					uncomment = false;
			}
			// RunUpdate groups all the line edits into one undo step.
			using (document.RunUpdate())
			{
				for (var line = lineStart; line != lineEnd; line = line.NextLine)
				{
					if (uncomment)
					{
						// Removes every "//" on the line, not only the leading one.
						document.Replace(line, document.GetText(line).Replace("//",""));
					}
					else
					{
						// Inserts at column zero, before any indentation.
						document.Insert(line.Offset, "//");
					}
				}
			}
		}

		/// <summary>
		/// Hides the skeleton before and after the method from view and makes it read-only, so only
		/// the method body can be seen and typed into.
		/// </summary>
		private void HideSkeleton()
		{
			//the newline seems to be part of the segment which malforms the nice classDef node name replacement
			TextAnchor methodStart = FEditor.Document.CreateAnchor(FSegments["method"].Item1.Offset - Environment.NewLine.Length);
			
			// With a "\r\n" newline and the method starting at offset 120, the hidden usings part
			// ends at 118.
			var usingsProvider = new HiddenTextElementGenerator(FSegments["usings"].Item1, methodStart);
			FEditor.TextArea.TextView.ElementGenerators.Add(usingsProvider);
			
			var endProvider = new HiddenTextElementGenerator(FSegments["end"].Item1, FSegments["end"].Item2);
			FEditor.TextArea.TextView.ElementGenerators.Add(endProvider);
			
			//the newline seems to be part of the segment which malforms the nice classDef node name replacement
			var skeleton = new TextSegmentReadOnlySectionProvider<TextSegment>(FEditor.Document);
			skeleton.Segments.Add(new TextSegment
			                       { StartOffset = 0, EndOffset = FSegments["method"].Item1.Offset });
			// The end segment is widened by one newline on each side, so the line breaks around it
			// can't be deleted from the editable body.
			skeleton.Segments.Add(new TextSegment
			                       { StartOffset = FSegments["end"].Item1.Offset - Environment.NewLine.Length, 
			                       	EndOffset = FSegments["end"].Item2.Offset + Environment.NewLine.Length } );
			FEditor.TextArea.ReadOnlySectionProvider = skeleton;
		}

		public void ClearErrors()
		{
			//remove all error markers
			foreach (var error in FErrorMarkers)
			{
				FEditor.TextArea.TextView.LineTransformers.Remove(error);
			}
			FErrorMarkers.Clear();
		}

		/// <summary>
		/// CompilerError lines and columns are 1-based, as GetOffset expects, and each marker runs
		/// from the reported column to the end of that line.
		/// </summary>
		public void SetErrors(CompilerErrorCollection errors)
		{
			foreach (CompilerError reportError in errors)
			{
				int start = FEditor.Document.GetOffset(reportError.Line, reportError.Column);
				int end = FEditor.Document.GetLineByOffset(start).EndOffset;
				
				var error = new ErrorMarker(FEditor.Document, start, end, reportError.ErrorText);
				
				FErrorMarkers.Add(error);
				FEditor.TextArea.TextView.LineTransformers.Add(error);
			}
			// Redraw is needed so the new line transformers apply to lines that are already on
			// screen.
			FEditor.TextArea.TextView.Redraw();
		}
	}
}
