// A plain stand-in for WebKit's WebView (MonoMac.WebKit), MonoMac.ObjCRuntime's Selector and the
// MonoMac.CoreGraphics namespace, which do not exist on Linux: only what the project uses. There is no web
// engine: a WebView prints the scripts it is asked to run and reports each page as loaded.
using System;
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
        internal WebScriptObject()
        {
        }

        /// <summary>Prints the call; there is no script engine to answer it.</summary>
        public NSObject CallWebScriptMethod(string name, NSObject[] arguments)
        {
            Host.Print("webview: {0}({1})", name, string.Join(", ", (arguments ?? new NSObject[0]).Select(item => item == null ? "null" : item.ToString())));
            return null;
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
            Host.Print("webview: {0}", script);
            return string.Empty;
        }
    }
}
