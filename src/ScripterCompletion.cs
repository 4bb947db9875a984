/*
 * Attaches code completion to an AvalonEdit TextEditor. The constructor subscribes to the text
 * area's TextEntered and TextEntering events and parses the editor's current text once with an
 * NRefactory C# parser. Typing "." opens a CompletionWindow filled with MyCompletionData entries.
 * While the window is open, typing a character that is not a letter or digit first inserts the
 * selected entry. Closing the window clears the field, so that check stops.
 */
using ICSharpCode.AvalonEdit;
using ICSharpCode.AvalonEdit.CodeCompletion;
using ICSharpCode.SharpDevelop.Dom;
using ICSharpCode.SharpDevelop.Dom.CSharp;
using ICSharpCode.SharpDevelop.Dom.NRefactoryResolver;
using System;
using System.Collections.Generic;
using System.Windows.Input;

namespace VVVV.Nodes.Scripter
{
    internal class ScripterCompletion
    {
        #region fields
        
        TextEditor FEditor;
        NRefactoryResolver resolver;
        ICSharpCode.NRefactory.IParser FParser;
        ParseInformation FParseInfo;
        CSharpExpressionFinder FFinder;
        CompletionWindow completionWindow;
        
        #endregion fields

        public ScripterCompletion(TextEditor editor)
        {
            FEditor = editor;
            FEditor.TextArea.TextEntered += textEditor_TextArea_TextEntered;
            FEditor.TextArea.TextEntering += textEditor_TextArea_TextEntering;
            
            resolver = new NRefactoryResolver(LanguageProperties.CSharp);

            using (var reader = new System.IO.StringReader(FEditor.Text))
            {
                FParser = ICSharpCode.NRefactory.ParserFactory.CreateParser(
                    ICSharpCode.NRefactory.SupportedLanguage.CSharp, reader);
                // Method bodies are skipped, so only declarations are parsed; the parser reads
                // the reader here, so this stays inside the using block.
                FParser.ParseMethodBodies = false;
                FParser.Parse();
            }
        }

        void textEditor_TextArea_TextEntered(object sender, TextCompositionEventArgs e)
        {
            
            if (e.Text == ".")
            {
                // A new window is created on each "."; the field holds the one currently open.
                completionWindow = new CompletionWindow(FEditor.TextArea);
                IList<ICompletionData> data = completionWindow.CompletionList.CompletionData;

                data.Add(new MyCompletionData("Item1"));
                data.Add(new MyCompletionData("Item2"));
                data.Add(new MyCompletionData("Item3"));
                
                completionWindow.Show();
                // Clearing the field on close is how TextEntering tells whether a window is open.
                completionWindow.Closed += delegate {
                    completionWindow = null;
                };
            }
        }

        void textEditor_TextArea_TextEntering(object sender, TextCompositionEventArgs e)
        {
            // The length check guards e.Text[0] against empty input.
            if (e.Text.Length > 0 && completionWindow != null)
            {
                if (!char.IsLetterOrDigit(e.Text[0]))
                {
                    // Whenever a non-letter is typed while the completion window is open,
                    // insert the currently selected element.
                    completionWindow.CompletionList.RequestInsertion(e);
                }
            }
        }
    }

    /// <summary>
    /// One completion entry. Its Text is shown as content, "Description for " plus Text is the
    /// description, it has no image and its priority is 0.
    /// </summary>
    public class MyCompletionData : ICompletionData
    {
        public MyCompletionData(string text)
        {
            this.Text = text;
        }

        public System.Windows.Media.ImageSource Image
        {
            get { return null; }
        }

        public string Text { get; private set; }

        public object Content
        {
            get { return this.Text; }
        }

        public object Description
        {
            get { return "Description for " + this.Text; }
        }

        public double Priority { get {return 0.0;} } 
        
        public void Complete(ICSharpCode.AvalonEdit.Editing.TextArea textArea, ICSharpCode.AvalonEdit.Document.ISegment completionSegment,
            EventArgs insertionRequestEventArgs)
        {
            // Replaces the segment the completion window covers with Text, so anything typed into
            // that segment is overwritten.
            textArea.Document.Replace(completionSegment, this.Text);
        }
    }
}
