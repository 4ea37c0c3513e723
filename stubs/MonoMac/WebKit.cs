// A plain stand-in for WebKit's WebView (MonoMac.WebKit), MonoMac.ObjCRuntime's Selector and the
// MonoMac.CoreGraphics namespace, which do not exist on Linux: only what the project uses. There is no web
// engine: a WebView prints the scripts it is asked to run (a call repeated at once, as a page polled, is printed
// only the first time) and reports each page as loaded. What the page would answer after a click in it (a map
// marker picked) is typed with the gesture `set <WebView outlet> <script method> <value>`: the next call of that
// method answers the value, later ones nothing again.
using System;
using System.Collections.Generic;
using System.Linq;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MonoMac.ObjCRuntime
{
    public class Selector
    {
        public Selector(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }
}

namespace MonoMac.CoreGraphics
{
    /// <summary>The project imports this namespace but uses none of its types (geometry is System.Drawing).</summary>
    internal static class CoreGraphicsNamespace
    {
    }
}

namespace MonoMac.WebKit
{
    public class WebFrameEventArgs : EventArgs
    {
        internal WebFrameEventArgs()
        {
        }
    }

    public class WebViewDragEventArgs : EventArgs
    {
        internal WebViewDragEventArgs()
        {
        }
    }

    public class WebScriptObject : NSObject
    {
        readonly Dictionary<string, string> _answers = new Dictionary<string, string>();
        string _callLast;

        internal WebScriptObject()
        {
        }

        /// <summary>Prints the call; it answers only what a gesture set for the method (once).</summary>
        public NSObject CallWebScriptMethod(string name, NSObject[] arguments)
        {
            CallPrint(string.Format("{0}({1})", name, string.Join(", ", (arguments ?? new NSObject[0]).Select(item => item == null ? "null" : item.ToString()))));
            string answer;
            if (!_answers.TryGetValue(name, out answer))
                return null;
            _answers.Remove(name);
            return new NSString(answer);
        }

        internal void CallPrint(string call)
        {
            if (call != _callLast)
                Host.Print("webview: {0}", call);
            _callLast = call;
        }

        internal void AnswerSet(string name, string value)
        {
            _answers[name] = value;
        }
    }

    public class WebView : NSView
    {
        readonly WebScriptObject _windowScriptObject = new WebScriptObject();
        string _mainFrameUrl;

        internal WebView()
        {
        }

        public event EventHandler<WebFrameEventArgs> FinishedLoad;

        public event EventHandler<WebViewDragEventArgs> UIWillPerformDragDestination;

        public WebScriptObject WindowScriptObject
        {
            get { return _windowScriptObject; }
        }

        /// <summary>Setting it "loads" the page: FinishedLoad follows on the main loop.</summary>
        public string MainFrameUrl
        {
            get { return _mainFrameUrl; }
            set
            {
                _mainFrameUrl = value;
                Host.Post(() =>
                {
                    var handler = FinishedLoad;
                    if (handler != null)
                        handler(this, new WebFrameEventArgs());
                });
            }
        }

        public string StringByEvaluatingJavaScriptFromString(string script)
        {
            _windowScriptObject.CallPrint(script);
            return string.Empty;
        }

        /// <summary>`set`: "&lt;script method&gt; &lt;value&gt;", the page's answer to the method's next call.</summary>
        internal void ScriptResultSet(string text)
        {
            var words = text.Trim().Split(new[] { ' ' }, 2);
            _windowScriptObject.AnswerSet(words[0], words.Length > 1 ? words[1] : string.Empty);
        }
    }
}
