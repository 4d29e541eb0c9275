// Stand-in for the mshtml interop types (namespace mshtml): the members the program calls on the
// document shown in the WPF WebBrowser (selection, body, text ranges). They are interfaces only;
// the browser control supplies the objects behind them, and none exists off Windows.
namespace mshtml
{
    /// <summary>An HTML document.</summary>
    public interface IHTMLDocument2
    {
        /// <summary>The current selection.</summary>
        IHTMLSelectionObject selection { get; }

        /// <summary>The body element.</summary>
        IHTMLElement body { get; }
    }

    /// <summary>The selection of a document.</summary>
    public interface IHTMLSelectionObject
    {
        /// <summary>"None", "Text" or "Control".</summary>
        string type { get; }

        /// <summary>A text range over the selection (late bound, as the interop type gives it).</summary>
        dynamic createRange();

        /// <summary>Clears the selection.</summary>
        void empty();
    }

    /// <summary>An HTML element.</summary>
    public interface IHTMLElement
    {
        string innerHTML { get; set; }
    }

    /// <summary>The body element.</summary>
    public interface IHTMLBodyElement
    {
        /// <summary>A text range over the whole body.</summary>
        IHTMLTxtRange createTextRange();
    }

    /// <summary>A range of text in a document.</summary>
    public interface IHTMLTxtRange
    {
        string htmlText { get; }

        string text { get; }

        void collapse(bool Start);

        int moveStart(string Unit, int Count);

        bool findText(string String, int count, int Flags);

        void select();

        void pasteHTML(string html);
    }
}
