// A plain stand-in for Cocoa's Foundation under the MonoMac names (MonoMac.Foundation), which does not exist
// on Linux: only the types and members the project uses. Objects hold their values in managed fields; the
// main thread, timers and bundle/plist/search-path lookups are served by Host.cs on this machine's files.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using MonoMac.AppKit;

namespace MonoMac.Foundation
{
    public delegate void NSAction();

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
            Name = name;
        }

        internal string Name { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = true)]
    public class ExportAttribute : Attribute
    {
        public ExportAttribute(string selector)
        {
            Selector = selector;
        }

        internal string Selector { get; private set; }
    }

    [AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
    public class OutletAttribute : ExportAttribute
    {
        public OutletAttribute() : base(null)
        {
        }
    }

    [AttributeUsage(AttributeTargets.Method, AllowMultiple = true)]
    public class ActionAttribute : ExportAttribute
    {
        public ActionAttribute(string selector) : base(selector)
        {
        }
    }

    public class NSObjectFlag
    {
        NSObjectFlag()
        {
        }
    }

    public class NSObject : IDisposable
    {
        /// <summary>The object whose outlet this one fills, and the outlet's name (set by nib loading).</summary>
        internal NSObject NibOwner;
        internal string NibOutletName;

        public NSObject()
        {
            Host.LiveObjectAdd(this);
        }

        /// <summary>
        /// The handle is ignored: where MonoMac wraps the native object it points to, this makes a
        /// new managed object, as the parameterless constructor does.
        /// </summary>
        public NSObject(IntPtr handle) : this()
        {
        }

        public NSObject(NSCoder coder) : this()
        {
        }

        public virtual void AwakeFromNib()
        {
        }

        public void BeginInvokeOnMainThread(NSAction action)
        {
            Host.Post(() => action());
        }

        public void InvokeOnMainThread(NSAction action)
        {
            Host.Invoke(() => action());
        }

        public void Dispose()
        {
            Host.LiveObjectRemove(this);
        }
    }

    public class NSCoder : NSObject
    {
    }

    public class NSString : NSObject
    {
        readonly string _value;

        public NSString(string value)
        {
            _value = value;
        }

        public override string ToString()
        {
            return _value;
        }

        public static explicit operator NSString(string value)
        {
            return new NSString(value);
        }
    }

    public class NSNumber : NSObject
    {
        readonly double _value;

        public NSNumber(bool value)
        {
            _value = value ? 1 : 0;
        }

        public NSNumber(double value)
        {
            _value = value;
        }

        public NSNumber(int value)
        {
            _value = value;
        }

        public bool BoolValue
        {
            get { return _value != 0; }
        }

        public override string ToString()
        {
            return _value.ToString(CultureInfo.InvariantCulture);
        }

        public static explicit operator int(NSNumber value)
        {
            return (int)value._value;
        }

        public static implicit operator NSNumber(bool value)
        {
            return new NSNumber(value);
        }
    }

    public struct NSRange
    {
        /// <summary>
        /// Both arguments are dropped, so a range here carries no location or length, unlike
        /// Foundation's NSRange, which keeps both.
        /// </summary>
        public NSRange(int location, int length)
        {
        }
    }

    public class NSDate : NSObject
    {
        internal DateTime Value;

        public static implicit operator NSDate(DateTime value)
        {
            return new NSDate { Value = value };
        }
    }

    public enum NSDateFormatterStyle
    {
        Short = 1,
        Medium = 2
    }

    public class NSDateFormatter : NSObject
    {
        public NSDateFormatterStyle DateStyle { get; set; }

        public NSDateFormatterStyle TimeStyle { get; set; }

        /// <summary>
        /// Only a short date and a medium time are written, using .NET's short date and long time
        /// patterns for the current culture rather than Cocoa's own locale formats; any other style
        /// adds nothing.
        /// </summary>
        public string ToString(NSDate date)
        {
            var culture = CultureInfo.CurrentCulture;
            var parts = new List<string>();
            if (DateStyle == NSDateFormatterStyle.Short)
                parts.Add(date.Value.ToString(culture.DateTimeFormat.ShortDatePattern, culture));
            if (TimeStyle == NSDateFormatterStyle.Medium)
                parts.Add(date.Value.ToString(culture.DateTimeFormat.LongTimePattern, culture));
            return string.Join(" ", parts);
        }
    }

    /// <summary>
    /// Keys are compared by their text. Built from an XML property list (NSDictionary(path)) or by the host.
    /// </summary>
    public class NSDictionary : NSObject
    {
        readonly Dictionary<string, NSObject> _items = new Dictionary<string, NSObject>();

        internal NSDictionary()
        {
        }

        /// <summary>Reads an XML plist whose root is a dict; a missing or unreadable file gives an empty dictionary.</summary>
        public NSDictionary(string path)
        {
            try
            {
                XElement root;
                // The DOCTYPE names Apple's DTD on the network: it is neither fetched nor read.
                using (var reader = System.Xml.XmlReader.Create(path, new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Ignore, XmlResolver = null }))
                    root = XDocument.Load(reader).Root;
                var dict = root == null ? null : root.Elements("dict").FirstOrDefault();
                if (dict != null)
                    Fill(this, dict);
            }
            catch (Exception ex) when (ex is IOException || ex is System.Xml.XmlException || ex is UnauthorizedAccessException)
            {
            }
        }

        internal void Set(string key, NSObject value)
        {
            _items[key] = value;
        }

        public NSObject ObjectForKey(NSObject key)
        {
            NSObject value;
            return key != null && _items.TryGetValue(key.ToString(), out value) ? value : null;
        }

        public NSObject ValueForKey(NSString key)
        {
            return ObjectForKey(key);
        }

        public NSObject this[NSString key]
        {
            get { return ObjectForKey(key); }
        }

        public NSObject this[string key]
        {
            get { return ObjectForKey(new NSString(key)); }
        }

        static void Fill(NSDictionary target, XElement dict)
        {
            string key = null;
            foreach (var element in dict.Elements())
            {
                if (element.Name == "key")
                {
                    key = element.Value;
                    continue;
                }
                if (key == null)
                    continue;
                var value = ValueRead(element);
                if (value != null)
                    target._items[key] = value;
                key = null;
            }
        }

        static NSObject ValueRead(XElement element)
        {
            switch (element.Name.LocalName)
            {
                case "string":
                    return new NSString(element.Value);
                case "integer":
                    return new NSNumber(int.Parse(element.Value, CultureInfo.InvariantCulture));
                case "real":
                    return new NSNumber(double.Parse(element.Value, CultureInfo.InvariantCulture));
                case "true":
                    return new NSNumber(true);
                case "false":
                    return new NSNumber(false);
                case "date":
                    return (NSDate)DateTime.Parse(element.Value, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal);
                case "dict":
                    var dict = new NSDictionary();
                    Fill(dict, element);
                    return dict;
                // Other plist values, such as array and data, are left out of the dictionary,
                // though Foundation reads them into NSArray and NSData.
                default:
                    return null;
            }
        }
    }

    public class NSNotification : NSObject
    {
        internal NSNotification(NSDictionary userInfo)
        {
            UserInfo = userInfo;
        }

        public NSDictionary UserInfo { get; private set; }
    }

    public class NSIndexSet : NSObject
    {
        public static NSIndexSet FromArray(int[] items)
        {
            // The items are ignored and the set is always empty, unlike Foundation, which holds
            // the given indexes.
            return new NSIndexSet();
        }
    }

    public class NSSortDescriptor : NSObject
    {
        public NSSortDescriptor(string key, bool ascending)
        {
            Key = key;
            Ascending = ascending;
        }

        public bool Ascending { get; private set; }

        public string Key { get; private set; }
    }

    public class NSAttributedString : NSObject
    {
        internal string Value;

        internal NSAttributedString()
        {
            Value = string.Empty;
        }

        public NSAttributedString(string value)
        {
            Value = value ?? string.Empty;
        }

        /// <summary>
        /// The attributes are dropped and only the text is kept, where Cocoa keeps the attributes
        /// on the string.
        /// </summary>
        public NSAttributedString(string value, NSStringAttributes attributes) : this(value)
        {
        }

        public static NSString ForegroundColorAttributeName
        {
            get { return new NSString("NSColor"); }
        }

        public static NSString ParagraphStyleAttributeName
        {
            get { return new NSString("NSParagraphStyle"); }
        }

        public int Length
        {
            get { return Value.Length; }
        }

        /// <summary>Measured as a fixed-width font would lay it out on one line (7 x 14 points a character).</summary>
        public SizeF Size
        {
            get { return new SizeF(Value.Length * 7f, 14f); }
        }

        /// <summary>There is no screen to draw on.</summary>
        public void DrawString(RectangleF rect)
        {
        }

        public override string ToString()
        {
            return Value;
        }
    }

    public class NSMutableAttributedString : NSAttributedString
    {
        public NSMutableAttributedString()
        {
        }

        public NSMutableAttributedString(NSAttributedString other) : base(other.Value)
        {
        }

        /// <summary>Attributes style the text only; the text stays as it is.</summary>
        public void AddAttribute(NSString attributeName, NSObject value, NSRange range)
        {
        }

        public void Append(NSAttributedString other)
        {
            Value += other.Value;
        }
    }

    /// <summary>
    /// A bundle is a folder: BundlePath/Contents/Info.plist, Contents/Resources, Contents/MacOS/&lt;executable&gt;.
    /// The main bundle is the app's output folder.
    /// </summary>
    public class NSBundle : NSObject
    {
        static NSBundle _mainBundle;
        NSDictionary _infoDictionary;

        public NSBundle(string path)
        {
            BundlePath = Path.GetFullPath(path).TrimEnd('/');
        }

        public static NSBundle MainBundle
        {
            get
            {
                if (_mainBundle == null)
                    _mainBundle = new NSBundle(AppContext.BaseDirectory);
                return _mainBundle;
            }
        }

        public string BundlePath { get; private set; }

        public string ResourcePath
        {
            get { return Path.Combine(BundlePath, "Contents", "Resources"); }
        }

        /// <summary>Contents/Info.plist, or Info.plist beside the program in the main bundle.</summary>
        public NSDictionary InfoDictionary
        {
            get
            {
                if (_infoDictionary == null)
                {
                    var path = Path.Combine(BundlePath, "Contents", "Info.plist");
                    if (!File.Exists(path) && File.Exists(Path.Combine(BundlePath, "Info.plist")))
                        path = Path.Combine(BundlePath, "Info.plist");
                    _infoDictionary = new NSDictionary(path);
                }
                return _infoDictionary;
            }
        }

        /// <summary>Contents/MacOS/&lt;CFBundleExecutable&gt;; the running program for the main bundle without one.</summary>
        public string ExecutablePath
        {
            get
            {
                var executable = InfoDictionary["CFBundleExecutable"];
                if (executable != null)
                    return Path.Combine(BundlePath, "Contents", "MacOS", executable.ToString());
                return this == _mainBundle ? Environment.ProcessPath : null;
            }
        }

        /// <summary>The path of &lt;ResourcePath&gt;/&lt;subpath&gt;/&lt;name&gt;[.type], or null when no such file or folder exists.</summary>
        public string PathForResource(string name, string ofType, string subpath, string localizationName)
        {
            // The localization name is ignored and no .lproj folder is searched, unlike Cocoa,
            // which also looks in the localized resource folders.
            var fileName = string.IsNullOrEmpty(ofType) ? name : name + "." + ofType;
            var path = Path.Combine(ResourcePath, subpath ?? string.Empty, fileName);
            return File.Exists(path) || Directory.Exists(path) ? path : null;
        }
    }

    public class NSProcessInfo : NSObject
    {
        static NSProcessInfo _processInfo;

        public static NSProcessInfo ProcessInfo
        {
            get
            {
                if (_processInfo == null)
                    _processInfo = new NSProcessInfo();
                return _processInfo;
            }
        }

        public string[] Arguments
        {
            get { return System.Environment.GetCommandLineArgs(); }
        }

        public NSDictionary Environment
        {
            get
            {
                var result = new NSDictionary();
                foreach (System.Collections.DictionaryEntry entry in System.Environment.GetEnvironmentVariables())
                    result.Set((string)entry.Key, new NSString((string)entry.Value));
                return result;
            }
        }

        /// <summary>
        /// "Version &lt;ProductVersion&gt; (Build &lt;ProductBuildVersion&gt;)" from SystemVersion.plist as macOS
        /// gives it; without that file, the kernel's version.
        /// </summary>
        public string OperatingSystemVersionString
        {
            get
            {
                var systemVersion = new NSDictionary("/System/Library/CoreServices/SystemVersion.plist");
                var version = systemVersion["ProductVersion"];
                if (version == null)
                    return "Version " + System.Environment.OSVersion.Version;
                var build = systemVersion["ProductBuildVersion"];
                return string.Format("Version {0} (Build {1})", version, build);
            }
        }
    }

    public enum NSSearchPathDirectory
    {
        ApplicationDirectory = 1,
        LibraryDirectory = 5,
        DocumentDirectory = 9,
        ApplicationSupportDirectory = 14
    }

    public enum NSSearchPathDomain
    {
        User = 1,
        System = 8
    }

    /// <summary>The macOS folder layout, with the user's folders under $HOME.</summary>
    public static class NSSearchPath
    {
        public static string[] GetDirectories(NSSearchPathDirectory directory, NSSearchPathDomain domainMask, bool expandTilde)
        {
            string path = null;
            if (domainMask == NSSearchPathDomain.User)
            {
                switch (directory)
                {
                    case NSSearchPathDirectory.LibraryDirectory: path = "~/Library"; break;
                    case NSSearchPathDirectory.DocumentDirectory: path = "~/Documents"; break;
                    case NSSearchPathDirectory.ApplicationSupportDirectory: path = "~/Library/Application Support"; break;
                }
            }
            else if (domainMask == NSSearchPathDomain.System && directory == NSSearchPathDirectory.ApplicationDirectory)
                path = "/Applications";
            // Any other directory or domain gives an empty array, where Foundation has paths for
            // many more of them.
            if (path == null)
                return new string[0];
            if (expandTilde && path.StartsWith("~"))
                path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + path.Substring(1);
            return new[] { path };
        }
    }

    public class NSUrl : NSObject
    {
        readonly string _value;

        public NSUrl(string value)
        {
            _value = value;
        }

        public static NSUrl FromString(string value)
        {
            return new NSUrl(value);
        }

        /// <summary>The URL's path part; a plain path stays as it is.</summary>
        public string Path
        {
            get
            {
                Uri uri;
                if (Uri.TryCreate(_value, UriKind.Absolute, out uri) && !_value.StartsWith("/"))
                    return uri.IsFile ? uri.LocalPath : Uri.UnescapeDataString(uri.AbsolutePath);
                return _value;
            }
        }

        public override string ToString()
        {
            return _value;
        }
    }

    public enum NSRunLoopMode
    {
        ModalPanel = 1
    }

    /// <summary>The one run loop: the main thread's (Host.cs).</summary>
    public class NSRunLoop : NSObject
    {
        static readonly NSRunLoop _current = new NSRunLoop();
        /// <summary>The run loop holds its timers until they are invalidated.</summary>
        internal readonly HashSet<NSTimer> Timers = new HashSet<NSTimer>();

        public static NSRunLoop Current
        {
            get { return _current; }
        }

        /// <summary>The main loop runs every mode, modal ones included.</summary>
        public void AddTimer(NSTimer timer, NSRunLoopMode forMode)
        {
            lock (Timers)
                Timers.Add(timer);
            timer.Schedule();
        }
    }

    /// <summary>Fires on the main loop every interval once a run loop holds it, until invalidated.</summary>
    public class NSTimer : NSObject
    {
        readonly double _seconds;
        readonly NSAction _action;
        System.Threading.Timer _timer;
        bool _isValid = true;

        NSTimer(double seconds, NSAction action)
        {
            _seconds = seconds;
            _action = action;
        }

        public static NSTimer CreateRepeatingTimer(double seconds, NSAction action)
        {
            return new NSTimer(seconds, action);
        }

        internal void Schedule()
        {
            var period = TimeSpan.FromSeconds(_seconds);
            _timer = new System.Threading.Timer(state => Host.Post(() => { if (_isValid) _action(); }), null, period, period);
        }

        public void Invalidate()
        {
            _isValid = false;
            if (_timer != null)
                _timer.Dispose();
            lock (NSRunLoop.Current.Timers)
                NSRunLoop.Current.Timers.Remove(this);
        }
    }

    public class NSUserNotification : NSObject
    {
        public string InformativeText { get; set; }

        public string Title { get; set; }
    }

    /// <summary>Delivering prints the notification on standard output.</summary>
    public class NSUserNotificationCenter : NSObject
    {
        static readonly NSUserNotificationCenter _default = new NSUserNotificationCenter();

        public static NSUserNotificationCenter DefaultUserNotificationCenter
        {
            get { return _default; }
        }

        /// <summary>
        /// Nothing here reads this, and DeliverNotification prints every notification; Cocoa asks
        /// this delegate whether to show a notification while the app is in front.
        /// </summary>
        public Func<NSUserNotificationCenter, NSUserNotification, bool> ShouldPresentNotification { get; set; }

        public void DeliverNotification(NSUserNotification notification)
        {
            Host.Print("notification: {0} | {1}", notification.Title, notification.InformativeText);
        }

        /// <summary>Delivered notifications are only printed, so there is nothing to remove.</summary>
        public void RemoveAllDeliveredNotifications()
        {
        }
    }
}
