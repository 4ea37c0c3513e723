// A plain stand-in for Cocoa's AppKit windows, controllers, alerts, panels and the application object under the
// MonoMac names (MonoMac.AppKit), which do not exist on Linux: only the types and members the project uses.
// Windows are not drawn: Host.cs loads their nibs' outlets, prints them on `show`, and answers alerts and
// panels from standard input.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using MonoMac.Foundation;
using MonoMac.ObjCRuntime;

namespace MonoMac.AppKit
{
    /// <summary>
    /// Keeps window visibility, sheets, modal windows and pending termination as plain fields, and
    /// hands the display, the main loop and the answers to sheets and alerts to the Host class.
    /// </summary>
    public enum NSAlertStyle
    {
        Warning = 0,
        Informational = 1,
        Critical = 2
    }

    public enum NSAlertButtonReturn
    {
        First = 1000,
        Second = 1001
    }

    public enum NSApplicationTerminateReply
    {
        Later = 2
    }

    public enum NSPanelButtonType
    {
        Ok = 1
    }

    public class NSWindow : NSResponder
    {
        bool _isVisible;
        internal NSWindowController WindowController;
        /// <summary>The sheet attached to this window and the handler to run when it ends.</summary>
        internal NSWindow Sheet;
        internal NSAction SheetDidEnd;

        internal NSWindow()
        {
        }

        public NSWindow(NSCoder coder) : base(coder)
        {
        }

        public NSWindow(IntPtr handle) : base(handle)
        {
        }

        public event EventHandler WillBeginSheet;

        public event EventHandler DidEndSheet;

        public event EventHandler WillClose;

        public string Title { get; set; }

        public RectangleF Frame { get; private set; }

        public bool IsVisible
        {
            get { return _isVisible; }
        }

        public Func<NSObject, bool> WindowShouldClose { get; set; }

        public void SetFrame(RectangleF frameRect, bool display)
        {
            // The display argument is ignored and nothing is redrawn, where Cocoa redraws the
            // window when it is true.
            Frame = frameRect;
        }

        public void MakeKeyAndOrderFront(NSObject sender)
        {
            OrderFront(sender);
            MakeKeyWindow();
        }

        public void MakeKeyWindow()
        {
            Host.KeyWindowSet(this);
        }

        public void OrderFront(NSObject sender)
        {
            _isVisible = true;
            Host.WindowAdd(this);
        }

        public void OrderFrontRegardless()
        {
            OrderFront(null);
        }

        public void OrderOut(NSObject sender)
        {
            _isVisible = false;
        }

        internal void Close()
        {
            var handler = WillClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
            _isVisible = false;
            Host.WindowRemove(this);
        }

        internal void OnWillBeginSheet()
        {
            var handler = WillBeginSheet;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        internal void OnDidEndSheet()
        {
            var handler = DidEndSheet;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class NSPanel : NSWindow
    {
        internal NSPanel()
        {
        }
    }

    /// <summary>Its sheet prints what it asks; the next input line answers: a path (relative to DirectoryUrl) or "cancel".</summary>
    public class NSSavePanel : NSPanel
    {
        internal Action<int> Completion;

        public NSSavePanel()
        {
        }

        public NSUrl DirectoryUrl { get; set; }

        /// <summary>DirectoryUrl's path, or the current directory without one.</summary>
        string DirectoryPath
        {
            get { return DirectoryUrl == null ? Environment.CurrentDirectory : DirectoryUrl.Path; }
        }

        public NSUrl Url { get; internal set; }

        public string NameFieldStringValue { get; set; }

        public string[] AllowedFileTypes { get; set; }

        public Func<NSSavePanel, NSUrl, bool> ShouldEnableUrl { get; set; }

        public void BeginSheet(NSWindow window, Action<int> resultCallback)
        {
            Completion = resultCallback;
            Host.SheetBegin(window, this);
            Host.Print("panel: {0} in {1}{2}{3}", this is NSOpenPanel ? "open" : "save",
                DirectoryPath,
                string.IsNullOrEmpty(NameFieldStringValue) ? string.Empty : " name " + NameFieldStringValue,
                AllowedFileTypes == null ? string.Empty : " types " + string.Join(",", AllowedFileTypes));
        }

        /// <summary>Takes an answer line; false when the path may not be chosen (the panel stays open).</summary>
        internal bool Answer(string line)
        {
            var text = line.Trim();
            int result;
            if (text.Equals("cancel", StringComparison.OrdinalIgnoreCase))
            {
                Url = null;
                result = 0;
            }
            else
            {
                var url = new NSUrl(Path.GetFullPath(Path.Combine(DirectoryPath, text)));
                if (ShouldEnableUrl != null && !ShouldEnableUrl(this, url))
                {
                    Host.Print("panel: {0} cannot be chosen", url.Path);
                    return false;
                }
                Url = url;
                result = (int)NSPanelButtonType.Ok;
            }
            Host.SheetEnd(this);
            Completion(result);
            return true;
        }
    }

    public class NSOpenPanel : NSSavePanel
    {
        public NSOpenPanel()
        {
        }

        public bool CanChooseDirectories { get; set; }

        public bool CanChooseFiles { get; set; }
    }

    public class NSWindowController : NSResponder
    {
        internal readonly string WindowNibName;
        NSWindow _window;

        public NSWindowController(NSCoder coder) : base(coder)
        {
        }

        public NSWindowController(IntPtr handle) : base(handle)
        {
        }

        public NSWindowController(string windowNibName)
        {
            WindowNibName = windowNibName;
        }

        public bool IsWindowLoaded
        {
            get { return _window != null; }
        }

        /// <summary>Read first, it loads the window's nib: the window, this controller's outlets, then AwakeFromNib.</summary>
        public NSWindow Window
        {
            get
            {
                if (_window == null)
                    Host.WindowNibLoad(this);
                return _window;
            }
            set
            {
                _window = value;
                if (value != null)
                    value.WindowController = this;
            }
        }

        public virtual void Close()
        {
            if (_window != null)
                _window.Close();
        }
    }

    public class NSViewController : NSResponder
    {
        internal readonly string NibName;
        NSView _view;

        public NSViewController(NSCoder coder) : base(coder)
        {
        }

        public NSViewController(IntPtr handle) : base(handle)
        {
        }

        public NSViewController(string nibName, NSBundle bundle)
        {
            // The bundle argument is ignored, where Cocoa looks the nib up in it, or in the main
            // bundle when it is null.
            NibName = nibName;
        }

        /// <summary>Read first, it calls LoadView.</summary>
        public NSView View
        {
            get
            {
                if (_view == null)
                    LoadView();
                return _view;
            }
            set
            {
                _view = value;
                if (value != null)
                    value.ViewController = this;
            }
        }

        /// <summary>Loads the nib: the view, this controller's outlets, then AwakeFromNib.</summary>
        public virtual void LoadView()
        {
            Host.ViewNibLoad(this);
        }
    }

    /// <summary>RunModal prints the alert and takes the button from the next input line (its number or title).</summary>
    public class NSAlert : NSObject
    {
        readonly List<NSButton> _buttons = new List<NSButton>();
        NSButton _suppressionButton;
        NSWindow _window;
        internal int? Result;
        internal Action<int> Completion;

        public NSAlert()
        {
        }

        public string MessageText { get; set; }

        public string InformativeText { get; set; }

        public NSAlertStyle AlertStyle { get; set; }

        public bool ShowsSuppressionButton { get; set; }

        public NSView AccessoryView { get; set; }

        public NSButton[] Buttons
        {
            get { return _buttons.ToArray(); }
        }

        public NSButton SuppressionButton
        {
            get
            {
                if (_suppressionButton == null)
                    _suppressionButton = new NSButton { Title = "Do not show this message again" };
                return _suppressionButton;
            }
        }

        public NSWindow Window
        {
            get
            {
                if (_window == null)
                    _window = new NSPanel();
                return _window;
            }
        }

        /// <summary>The first button answers Return; a "Cancel" button answers Escape, as in Cocoa.</summary>
        public NSButton AddButton(string title)
        {
            var button = new NSButton { Title = title };
            if (_buttons.Count == 0)
                button.KeyEquivalent = "\r";
            else if (title == "Cancel")
                button.KeyEquivalent = "\u001b";
            button.NibOwner = this;
            _buttons.Add(button);
            return button;
        }

        public int RunModal()
        {
            return Host.AlertRun(this, null);
        }

        public int RunSheetModal(NSWindow window)
        {
            return Host.AlertRun(this, window);
        }

        /// <summary>When answered, calls the delegate's method exported with that selector (alert, return code, context).</summary>
        public void BeginSheet(NSWindow window, NSObject modalDelegate, Selector didEndSelector, IntPtr contextInfo)
        {
            Completion = result => Host.SelectorSend(modalDelegate, didEndSelector.Name, this, result, contextInfo);
            Host.AlertSheetBegin(this, window);
        }

        public void BeginSheet(NSWindow window)
        {
            Completion = result => { };
            Host.AlertSheetBegin(this, window);
        }

        internal void ButtonsEnsure()
        {
            if (_buttons.Count == 0)
                AddButton("OK");
        }

        internal void ButtonClick(NSButton button)
        {
            Result = (int)NSAlertButtonReturn.First + _buttons.IndexOf(button);
        }
    }

    public class NSApplicationDelegate : NSObject
    {
        public NSApplicationDelegate()
        {
        }

        public virtual void FinishedLaunching(NSObject notification)
        {
        }

        public virtual bool ApplicationShouldHandleReopen(NSApplication sender, bool hasVisibleWindows)
        {
            return true;
        }

        /// <summary>Terminate now (1) unless overridden.</summary>
        public virtual NSApplicationTerminateReply ApplicationShouldTerminate(NSApplication sender)
        {
            return (NSApplicationTerminateReply)1;
        }

        public virtual void WillTerminate(NSNotification notification)
        {
        }
    }

    public class NSApplication : NSResponder
    {
        static NSApplication _sharedApplication;
        internal NSApplicationDelegate Delegate;
        internal readonly Stack<NSWindow> ModalWindows = new Stack<NSWindow>();
        bool _isTerminationPending;

        NSApplication()
        {
        }

        public static NSApplication SharedApplication
        {
            get
            {
                if (_sharedApplication == null)
                    _sharedApplication = new NSApplication();
                return _sharedApplication;
            }
        }

        public NSWindow ModalWindow
        {
            get { return ModalWindows.Count == 0 ? null : ModalWindows.Peek(); }
        }

        public NSWindow[] Windows
        {
            get { return Host.Windows(); }
        }

        /// <summary>Makes this thread the main thread.</summary>
        public static void Init()
        {
            Host.Init();
        }

        /// <summary>
        /// Loads the main menu nib's delegate (the class registered "AppDelegate"), calls FinishedLaunching and runs
        /// the main loop, with the user's gestures from standard input, until the application terminates.
        /// </summary>
        public static void Main(string[] args)
        {
            Host.Main(args);
        }

        /// <summary>Runs the main loop until StopModal, with the window key.</summary>
        public int RunModalForWindow(NSWindow window)
        {
            window.MakeKeyAndOrderFront(null);
            ModalWindows.Push(window);
            Host.Run(() => !ModalWindows.Contains(window));
            return -1000;
        }

        public void StopModal()
        {
            if (ModalWindows.Count > 0)
                ModalWindows.Pop();
        }

        /// <summary>Brings the app's windows on screen to the front; windows not ordered in stay off screen.</summary>
        public void ActivateIgnoringOtherApps(bool flag)
        {
            // The flag is ignored, where Cocoa uses it to decide whether to activate while another
            // application is active.
            foreach (var window in Host.Windows().Where(item => item.WindowController != null && item.IsVisible))
                window.OrderFront(null);
        }

        public void Hide(NSObject sender)
        {
            foreach (var window in Host.Windows())
                window.OrderOut(sender);
        }

        public void BeginSheet(NSWindow sheet, NSWindow docWindow, NSAction didEndHandler)
        {
            docWindow.SheetDidEnd = didEndHandler;
            Host.SheetBegin(docWindow, sheet);
        }

        public void EndSheet(NSWindow sheet)
        {
            Host.SheetEnd(sheet);
        }

        /// <summary>Asks the delegate: Now (1) terminates, Later waits for ReplyToApplicationShouldTerminate, Cancel (0) stays.</summary>
        public void Terminate(NSObject sender)
        {
            var reply = Delegate == null ? (NSApplicationTerminateReply)1 : Delegate.ApplicationShouldTerminate(this);
            if (reply == NSApplicationTerminateReply.Later)
                _isTerminationPending = true;
            else if ((int)reply == 1)
                Host.Exit();
        }

        public void ReplyToApplicationShouldTerminate(bool shouldTerminate)
        {
            if (!_isTerminationPending)
                return;
            _isTerminationPending = false;
            if (shouldTerminate)
                Host.Post(Host.Exit);
        }
    }

    public class NSStatusItem : NSObject
    {
        internal NSStatusItem()
        {
        }

        public bool HighlightMode { get; set; }

        public NSImage Image { get; set; }

        public NSMenu Menu { get; set; }

        public string ToolTip { get; set; }
    }

    public class NSStatusBar : NSObject
    {
        static readonly NSStatusBar _systemStatusBar = new NSStatusBar();
        internal readonly List<NSStatusItem> Items = new List<NSStatusItem>();

        NSStatusBar()
        {
        }

        public static NSStatusBar SystemStatusBar
        {
            get { return _systemStatusBar; }
        }

        public NSStatusItem CreateStatusItem(float length)
        {
            // The length argument is ignored, where Cocoa uses it as the item's width in the menu
            // bar.
            var item = new NSStatusItem();
            Items.Add(item);
            return item;
        }

        public void RemoveStatusItem(NSStatusItem item)
        {
            Items.Remove(item);
        }
    }

    public class NSWorkspace : NSObject
    {
        static readonly NSWorkspace _sharedWorkspace = new NSWorkspace();

        NSWorkspace()
        {
        }

        public static NSWorkspace SharedWorkspace
        {
            get { return _sharedWorkspace; }
        }

        /// <summary>Prints the URL: there is no browser to open it in.</summary>
        public bool OpenUrl(NSUrl url)
        {
            Host.Print("open url: {0}", url);
            // This stub always returns true, where Cocoa returns false when no application could
            // open the URL.
            return true;
        }

        /// <summary>The first &lt;name&gt;.app under /Applications, ~/Applications or /System/Applications, else null.</summary>
        public string FullPathForApplication(string appName)
        {
            var folders = new[]
            {
                "/Applications",
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), "Applications"),
                "/System/Applications"
            };
            var bundleName = appName.EndsWith(".app") ? appName : appName + ".app";
            // Only these three folders are searched, where Cocoa asks Launch Services and can find
            // an application installed anywhere.
            return folders.Select(folder => Path.Combine(folder, bundleName)).FirstOrDefault(Directory.Exists);
        }
    }
}
