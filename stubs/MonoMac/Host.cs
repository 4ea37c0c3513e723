// A plain stand-in for what Cocoa's runtime does for a MonoMac app (the main run loop, nib loading, the user's
// input and the screen), which does not exist on Linux. The main loop runs on the thread that called
// NSApplication.Init; nibs are not files here, so loading one fills each [Outlet] with a new object of its
// declared type; the user's gestures come from standard input, one a line, and what the user would see is
// printed on standard output:
//   action <selector> [<class>]   send the [Action]/[Export] method with that selector on the live objects that have it
//   set <Outlet> <text>           type into a text field (Changed) or text view (TextDidEndEditing, as with Return);
//                                 for a WebView, what its page answers (WebKit.cs)
//   state <Outlet> on|off|mixed   click a checkbox or radio button into that state
//   state <Table> <row> on|off    click the checkbox in a table or outline row (its index or a text in it)
//   select <Outlet> <index|title> pick a popup item, table row or tab
//   click <Outlet>                click a push button (Activated, then its action)
//   show                          print the application's menus and the key window's controller with its outlets
//   wait <text>                   hold the next lines until what `show` prints holds the text (at most 120 s), then
//                                 print that and "wait: <text>" (or "error: waited 120 s for <text>")
//   quit                          terminate the application
// An outlet may be named <class>.<outlet>. An alert or panel takes its answer from the next line that is not a
// gesture: a button's number or title (add "suppress" to tick the suppression box), a path or "cancel".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using MonoMac.AppKit;
using MonoMac.Foundation;

namespace MonoMac
{
    internal static class Host
    {
        static readonly BlockingCollection<object> _items = new BlockingCollection<object>();
        static int _mainThreadId = -1;
        static readonly object _lock = new object();
        static readonly List<WeakReference<NSObject>> _liveObjects = new List<WeakReference<NSObject>>();
        static readonly ConcurrentDictionary<Type, bool> _registeredTypes = new ConcurrentDictionary<Type, bool>();
        static readonly ConcurrentDictionary<Type, MemberInfo[]> _outlets = new ConcurrentDictionary<Type, MemberInfo[]>();
        static readonly ConcurrentDictionary<Type, KeyValuePair<string, MethodInfo>[]> _exports = new ConcurrentDictionary<Type, KeyValuePair<string, MethodInfo>[]>();
        static readonly List<NSWindow> _windows = new List<NSWindow>();
        static NSWindow _keyWindow;
        /// <summary>Open sheets (alerts, panels, windows), the last on top, with the window each is attached to.</summary>
        static readonly List<KeyValuePair<NSObject, NSWindow>> _sheets = new List<KeyValuePair<NSObject, NSWindow>>();
        static readonly string[] _gestures = { "action", "set", "state", "select", "click", "show", "wait", "quit" };
        /// <summary>`wait`: its text, its end, and the input lines held until then (an alert still takes them).</summary>
        static string _waitText;
        static DateTime _waitEnd, _waitNextCheck;
        static readonly Queue<string> _heldLines = new Queue<string>();
        const int WaitSeconds = 120;

        #region Main loop

        internal static void Init()
        {
            if (_mainThreadId < 0)
                _mainThreadId = Thread.CurrentThread.ManagedThreadId;
            // As NSApplication.Init does: awaits begun on the main thread go on in the main loop.
            if (IsMainThread && !(SynchronizationContext.Current is MainLoopContext))
                SynchronizationContext.SetSynchronizationContext(new MainLoopContext());
        }

        sealed class MainLoopContext : SynchronizationContext
        {
            public override void Post(SendOrPostCallback callback, object state)
            {
                Host.Post(() => callback(state));
            }

            public override void Send(SendOrPostCallback callback, object state)
            {
                Host.Invoke(() => callback(state));
            }

            public override SynchronizationContext CreateCopy()
            {
                return this;
            }
        }

        static bool IsMainThread
        {
            get { return _mainThreadId < 0 || Thread.CurrentThread.ManagedThreadId == _mainThreadId; }
        }

        internal static void Post(Action action)
        {
            _items.Add(action);
        }

        /// <summary>Runs the action on the main loop and waits for it; on the main thread it runs at once.</summary>
        internal static void Invoke(Action action)
        {
            if (IsMainThread)
            {
                action();
                return;
            }
            Exception exception = null;
            using (var done = new ManualResetEventSlim())
            {
                Post(() =>
                {
                    try { action(); }
                    catch (Exception ex) { exception = ex; }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            if (exception != null)
                ExceptionDispatchInfo.Capture(exception).Throw();
        }

        /// <summary>Runs posted work and input lines until isDone says so; during a `wait` input lines are held.</summary>
        internal static void Run(Func<bool> isDone)
        {
            while (!isDone())
            {
                WaitCheck();
                object item;
                if (_waitText == null && _heldLines.Count > 0)
                    item = _heldLines.Dequeue();
                else if (!_items.TryTake(out item, 100))
                    continue;
                var action = item as Action;
                if (action != null)
                    action();
                else if (_waitText != null)
                    _heldLines.Enqueue((string)item);
                else
                    LineHandle((string)item);
            }
        }

        /// <summary>Ends a `wait` once what `show` prints holds its text, or when its time is up.</summary>
        static void WaitCheck()
        {
            if (_waitText == null || DateTime.UtcNow < _waitNextCheck)
                return;
            _waitNextCheck = DateTime.UtcNow.AddMilliseconds(250);
            var text = ShowTextGet();
            var found = text.Contains(_waitText);
            if (!found && DateTime.UtcNow < _waitEnd)
                return;
            Print(text);
            Print(found ? "wait: {0}" : "error: waited {1} s for {0}", _waitText, WaitSeconds);
            _waitText = null;
        }

        internal static void Main(string[] args)
        {
            Init();
            // Cocoa makes the delegate from the main nib, whatever its class is named; here only a
            // non-abstract NSApplicationDelegate registered under the name AppDelegate is found.
            var delegateType = RegisteredTypeFind("AppDelegate", typeof(NSApplicationDelegate));
            if (delegateType == null)
                throw new InvalidOperationException("No NSApplicationDelegate class is registered as \"AppDelegate\".");
            var appDelegate = (NSApplicationDelegate)Activator.CreateInstance(delegateType, true);
            NSApplication.SharedApplication.Delegate = appDelegate;
            var created = new List<NSObject>();
            OutletsFill(appDelegate, created, 0);
            Awake(created, appDelegate);

            var reader = new Thread(InputRead) { IsBackground = true, Name = "Standard input" };
            reader.Start();
            Post(() => appDelegate.FinishedLaunching(new NSNotification(null)));
            Run(() => false);
        }

        /// <summary>Standard input's lines go to the main loop; at its end nothing more comes and the app runs on.</summary>
        static void InputRead()
        {
            string line;
            while ((line = Console.In.ReadLine()) != null)
                _items.Add(line.TrimEnd('\r'));
        }

        internal static void Exit()
        {
            var appDelegate = NSApplication.SharedApplication.Delegate;
            if (appDelegate != null)
                appDelegate.WillTerminate(new NSNotification(null));
            Console.Out.Flush();
            Environment.Exit(0);
        }

        internal static void Print(string format, params object[] args)
        {
            lock (_lock)
            {
                Console.Out.WriteLine(args.Length == 0 ? format : string.Format(format, args));
                Console.Out.Flush();
            }
        }

        #endregion

        #region Live objects, windows and sheets

        internal static void LiveObjectAdd(NSObject item)
        {
            var type = item.GetType();
            if (!_registeredTypes.GetOrAdd(type, key => key.IsDefined(typeof(RegisterAttribute), true)))
                return;
            lock (_lock)
                _liveObjects.Add(new WeakReference<NSObject>(item));
        }

        internal static void LiveObjectRemove(NSObject item)
        {
            lock (_lock)
                _liveObjects.RemoveAll(reference => { NSObject target; return !reference.TryGetTarget(out target) || target == item; });
        }

        static List<NSObject> LiveObjects()
        {
            lock (_lock)
            {
                var result = new List<NSObject>();
                _liveObjects.RemoveAll(reference =>
                {
                    NSObject target;
                    if (!reference.TryGetTarget(out target))
                        return true;
                    result.Add(target);
                    return false;
                });
                return result;
            }
        }

        internal static NSWindow[] Windows()
        {
            lock (_lock)
                return _windows.ToArray();
        }

        internal static void WindowAdd(NSWindow window)
        {
            lock (_lock)
            {
                if (!_windows.Contains(window))
                    _windows.Add(window);
            }
        }

        internal static void WindowRemove(NSWindow window)
        {
            lock (_lock)
                _windows.Remove(window);
            if (_keyWindow == window)
                _keyWindow = null;
        }

        internal static void KeyWindowSet(NSWindow window)
        {
            WindowAdd(window);
            _keyWindow = window;
        }

        internal static void SheetBegin(NSWindow window, NSObject sheet)
        {
            if (window != null)
                window.OnWillBeginSheet();
            var sheetWindow = sheet as NSWindow;
            if (sheetWindow != null)
            {
                sheetWindow.OrderFront(null);
                if (window != null)
                    window.Sheet = sheetWindow;
            }
            _sheets.Add(new KeyValuePair<NSObject, NSWindow>(sheet, window));
        }

        internal static void SheetEnd(NSObject sheet)
        {
            var index = _sheets.FindIndex(item => item.Key == sheet);
            if (index < 0)
                return;
            var window = _sheets[index].Value;
            _sheets.RemoveAt(index);
            var sheetWindow = sheet as NSWindow;
            if (window == null)
                return;
            if (sheetWindow != null && window.Sheet == sheetWindow)
            {
                window.Sheet = null;
                var didEnd = window.SheetDidEnd;
                window.SheetDidEnd = null;
                if (didEnd != null)
                    didEnd();
            }
            window.OnDidEndSheet();
        }

        #endregion

        #region Alerts

        internal static int AlertRun(NSAlert alert, NSWindow window)
        {
            alert.ButtonsEnsure();
            alert.Result = null;
            if (window != null)
                window.OnWillBeginSheet();
            AlertPrint(alert);
            // Cocoa's runModal blocks in its own modal loop; this nested loop also runs posted
            // work and gestures, and takes any other line as the alert's answer.
            Run(() => alert.Result.HasValue, alert);
            if (window != null)
                window.OnDidEndSheet();
            return alert.Result.Value;
        }

        /// <summary>The nested loop of a modal alert: lines that are not gestures answer it.</summary>
        static void Run(Func<bool> isDone, NSAlert alert)
        {
            while (!isDone())
            {
                object item;
                if (_heldLines.Count > 0)
                    item = _heldLines.Dequeue();
                else if (!_items.TryTake(out item, 100))
                    continue;
                var action = item as Action;
                var line = item as string;
                if (action != null)
                    action();
                else if (IsGesture(line))
                    GestureRun(line);
                else
                    AlertAnswer(alert, line);
            }
        }

        internal static void AlertSheetBegin(NSAlert alert, NSWindow window)
        {
            alert.ButtonsEnsure();
            alert.Result = null;
            SheetBegin(window, alert);
            AlertPrint(alert);
        }

        static void AlertPrint(NSAlert alert)
        {
            Print("alert: {0}", alert.MessageText);
            if (!string.IsNullOrEmpty(alert.InformativeText))
                Print("alert text: {0}", alert.InformativeText);
            Print("alert buttons: {0}{1}", string.Join(" | ", alert.Buttons.Select((button, index) => (index + 1) + " " + button.Title)),
                alert.ShowsSuppressionButton ? " (suppress: " + alert.SuppressionButton.Title + ")" : string.Empty);
        }

        static void AlertAnswer(NSAlert alert, string line)
        {
            var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();
            if (words.Remove("suppress"))
                alert.SuppressionButton.State = NSCellStateValue.On;
            var answer = string.Join(" ", words);
            var buttons = alert.Buttons;
            int number;
            var button = int.TryParse(answer, out number) && number >= 1 && number <= buttons.Length
                ? buttons[number - 1]
                : buttons.FirstOrDefault(item => string.Equals(item.Title, answer, StringComparison.OrdinalIgnoreCase));
            if (button == null)
            {
                Print("alert: no button \"{0}\"", answer);
                return;
            }
            Click(button);
        }

        #endregion

        #region Nib loading

        internal static void WindowNibLoad(NSWindowController controller)
        {
            var name = controller.WindowNibName ?? RegisterNameGet(controller.GetType()).Replace("Controller", string.Empty);
            var window = (NSWindow)Instantiate(RegisteredTypeFind(name, typeof(NSWindow)) ?? typeof(NSWindow));
            // Cocoa takes the window's title from the nib, but here every loaded window starts
            // with an empty title.
            window.Title = string.Empty;
            controller.Window = window;
            WindowAdd(window);
            var created = new List<NSObject> { window };
            OutletsFill(window, created, 1);
            OutletsFill(controller, created, 0);
            Awake(created, controller);
        }

        internal static void ViewNibLoad(NSViewController controller)
        {
            var name = controller.NibName ?? RegisterNameGet(controller.GetType()).Replace("Controller", string.Empty);
            var view = (NSView)Instantiate(RegisteredTypeFind(name, typeof(NSView)) ?? typeof(NSView));
            controller.View = view;
            var created = new List<NSObject> { view };
            OutletsFill(view, created, 1);
            OutletsFill(controller, created, 0);
            TableColumnsRead(name, controller);
            Awake(created, controller);
        }

        /// <summary>
        /// The columns of a table that has no column outlets, as its nib holds them: &lt;nib&gt;.columns in the main
        /// bundle's resources, a line each: "&lt;table outlet&gt; &lt;column identifier&gt; ...".
        /// </summary>
        static void TableColumnsRead(string nibName, NSObject owner)
        {
            var path = NSBundle.MainBundle.PathForResource(nibName, "columns", null, null);
            if (path == null)
                return;
            foreach (var words in System.IO.File.ReadAllLines(path).Select(line => line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries)))
            {
                var table = words.Length < 2 ? null : OutletValuesGet(owner).FirstOrDefault(item => item.Key == words[0]).Value as NSTableView;
                if (table != null && table.Columns.Count == 0)
                    table.Columns.AddRange(words.Skip(1).Select(identifier => new NSTableColumn { Identifier = identifier }));
            }
        }

        static void Awake(List<NSObject> created, NSObject owner)
        {
            foreach (var item in created.Where(item => IsCustom(item.GetType())))
                item.AwakeFromNib();
            owner.AwakeFromNib();
        }

        static bool IsCustom(Type type)
        {
            return type.Assembly != typeof(Host).Assembly;
        }

        static string RegisterNameGet(Type type)
        {
            var attribute = type.GetCustomAttributes<RegisterAttribute>(true).FirstOrDefault();
            return attribute == null ? type.Name : attribute.Name;
        }

        static Type RegisteredTypeFind(string name, Type baseType)
        {
            foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies().Where(item => item != typeof(Host).Assembly && !item.IsDynamic))
            {
                Type[] types;
                try { types = assembly.GetTypes(); }
                catch (ReflectionTypeLoadException ex) { types = ex.Types.Where(item => item != null).ToArray(); }
                var type = types.FirstOrDefault(item => baseType.IsAssignableFrom(item) && !item.IsAbstract
                    && item.GetCustomAttributes<RegisterAttribute>(false).Any(attribute => attribute.Name == name));
                if (type != null)
                    return type;
            }
            return null;
        }

        /// <summary>As a nib makes its objects: a custom class through its (IntPtr) or (NSCoder) constructor.</summary>
        static object Instantiate(Type type)
        {
            const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            if (type.IsAbstract)
                return null;
            var constructor = type.GetConstructor(flags, null, new[] { typeof(IntPtr) }, null);
            if (constructor != null && IsCustom(type))
                return constructor.Invoke(new object[] { IntPtr.Zero });
            constructor = type.GetConstructor(flags, null, new[] { typeof(NSCoder) }, null);
            if (constructor != null && IsCustom(type))
                return constructor.Invoke(new object[] { new NSCoder() });
            constructor = type.GetConstructor(flags, null, Type.EmptyTypes, null);
            return constructor == null ? null : constructor.Invoke(null);
        }

        static MemberInfo[] OutletsGet(Type type)
        {
            return _outlets.GetOrAdd(type, key =>
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var result = new List<MemberInfo>();
                for (var current = key; current != null && current != typeof(NSObject); current = current.BaseType)
                {
                    result.AddRange(current.GetProperties(flags).Where(item => item.IsDefined(typeof(OutletAttribute), false)));
                    result.AddRange(current.GetFields(flags).Where(item => item.IsDefined(typeof(OutletAttribute), false)));
                }
                return result.ToArray();
            });
        }

        static Type MemberTypeGet(MemberInfo member)
        {
            var property = member as PropertyInfo;
            return property != null ? property.PropertyType : ((FieldInfo)member).FieldType;
        }

        static object MemberValueGet(MemberInfo member, object owner)
        {
            var property = member as PropertyInfo;
            return property != null ? property.GetValue(owner) : ((FieldInfo)member).GetValue(owner);
        }

        static void MemberValueSet(MemberInfo member, object owner, object value)
        {
            var property = member as PropertyInfo;
            if (property != null)
                property.SetValue(owner, value);
            else
                ((FieldInfo)member).SetValue(owner, value);
        }

        static IEnumerable<KeyValuePair<string, NSObject>> OutletValuesGet(NSObject owner)
        {
            foreach (var member in OutletsGet(owner.GetType()))
                yield return new KeyValuePair<string, NSObject>(member.Name, MemberValueGet(member, owner) as NSObject);
        }

        /// <summary>
        /// Fills each empty outlet with a new object of its declared type (a text view inside a scroll view, as
        /// Interface Builder places it; custom views with their own outlets), then gives a lone table the owner's
        /// columns (identifier from the outlet's name, data cell from the matching ...Cell outlet) and a lone tab
        /// view the owner's tab items.
        /// </summary>
        static void OutletsFill(NSObject owner, List<NSObject> created, int depth)
        {
            foreach (var member in OutletsGet(owner.GetType()))
            {
                if (MemberValueGet(member, owner) != null)
                    continue;
                // A nib keeps whatever objects were placed in it; here an outlet whose declared
                // type is abstract or has no usable constructor stays null.
                var value = Instantiate(MemberTypeGet(member)) as NSObject;
                if (value == null)
                    continue;
                value.NibOwner = owner;
                value.NibOutletName = member.Name;
                MemberValueSet(member, owner, value);
                if (value is NSTextView)
                    new NSScrollView().AddSubview((NSView)value);
                if (IsCustom(value.GetType()))
                {
                    created.Add(value);
                    if (depth < 8)
                        OutletsFill(value, created, depth + 1);
                }
            }

            var outlets = OutletValuesGet(owner).Where(item => item.Value != null).ToList();
            var tables = outlets.Select(item => item.Value).OfType<NSTableView>().ToList();
            if (tables.Count == 1)
            {
                foreach (var column in outlets.Where(item => item.Value is NSTableColumn))
                {
                    var tableColumn = (NSTableColumn)column.Value;
                    var name = column.Key.TrimStart('_');
                    if (name.StartsWith("TableColumn"))
                        name = name.Substring("TableColumn".Length);
                    if (name.EndsWith("Column"))
                        name = name.Substring(0, name.Length - "Column".Length);
                    if (tableColumn.Identifier == null)
                        tableColumn.Identifier = name;
                    var cell = outlets.FirstOrDefault(item => item.Key.TrimStart('_') == name + "Cell" && item.Value is NSCell);
                    if (cell.Value != null)
                        _dataCells.AddOrUpdate(tableColumn, cell.Value.GetType());
                    if (!tables[0].Columns.Contains(tableColumn))
                        tables[0].Columns.Add(tableColumn);
                }
            }
            var tabViews = outlets.Select(item => item.Value).OfType<NSTabView>().ToList();
            if (tabViews.Count == 1)
            {
                foreach (var item in outlets.Select(outlet => outlet.Value).OfType<NSTabViewItem>())
                {
                    if (!tabViews[0].Items.Contains(item))
                        tabViews[0].Add(item);
                }
            }
        }

        static readonly ConditionalWeakTable<NSTableColumn, Type> _dataCells = new ConditionalWeakTable<NSTableColumn, Type>();

        #endregion

        #region Actions

        static KeyValuePair<string, MethodInfo>[] ExportsGet(Type type)
        {
            return _exports.GetOrAdd(type, key =>
            {
                const BindingFlags flags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;
                var result = new List<KeyValuePair<string, MethodInfo>>();
                for (var current = key; current != null && current != typeof(NSObject); current = current.BaseType)
                {
                    foreach (var method in current.GetMethods(flags))
                    {
                        foreach (var attribute in method.GetCustomAttributes<ExportAttribute>(false).Where(item => item.Selector != null))
                            result.Add(new KeyValuePair<string, MethodInfo>(attribute.Selector, method));
                    }
                }
                return result.ToArray();
            });
        }

        /// <summary>The [Action]/[Export] method with that selector, or null.</summary>
        static MethodInfo ExportFind(Type type, string selector)
        {
            return ExportsGet(type).FirstOrDefault(item => item.Key == selector).Value;
        }

        /// <summary>Outlet and action names meet when they say the same without "button", "clicked", "_Activated" and the like.</summary>
        static string NameNormalize(string name)
        {
            var result = name.TrimEnd(':').TrimStart('_').ToLowerInvariant();
            foreach (var word in new[] { "_activated", "activated", "checkedchanged", "changed", "clicked", "selected", "action", "button", "item" })
                result = result.Replace(word, string.Empty);
            return result;
        }

        static object MethodInvoke(MethodInfo method, object target, params object[] args)
        {
            try
            {
                return method.Invoke(target, args.Take(method.GetParameters().Length).ToArray());
            }
            catch (TargetInvocationException ex)
            {
                ExceptionDispatchInfo.Capture(ex.InnerException).Throw();
                throw;
            }
        }

        /// <summary>`action`: like a click on a control or menu item wired to the selector; disabled ones don't send.</summary>
        static void ActionSend(string selector, string className)
        {
            var sent = false;
            // Cocoa sends an action to one target found along the responder chain; here every live
            // object of a [Register] type that has the selector receives it, narrowed to one class
            // name when one is given.
            foreach (var target in LiveObjects())
            {
                if (className != null && target.GetType().Name != className)
                    continue;
                var method = ExportFind(target.GetType(), selector);
                if (method == null)
                    continue;
                var parameterType = method.GetParameters().Select(item => item.ParameterType).FirstOrDefault();
                var sender = OutletValuesGet(target).FirstOrDefault(item => item.Value != null && NameNormalize(item.Key) == NameNormalize(selector)
                    && (parameterType == null || parameterType.IsInstanceOfType(item.Value))).Value;
                if (!IsEnabled(sender))
                {
                    Print("error: {0} is disabled", sender.NibOutletName);
                    sent = true;
                    continue;
                }
                MethodInvoke(method, target, sender);
                sent = true;
            }
            if (!sent)
                Print("error: no object answers {0}", selector);
        }

        /// <summary>A click on a control: an alert's button ends the alert; others raise Activated, then send their action.</summary>
        internal static void Click(NSObject control)
        {
            var alert = control.NibOwner as NSAlert;
            if (alert != null)
            {
                alert.ButtonClick((NSButton)control);
                if (_sheets.Any(item => item.Key == alert))
                {
                    SheetEnd(alert);
                    alert.Completion(alert.Result.Value);
                }
                return;
            }
            if (control is NSControl)
                ((NSControl)control).OnActivated();
            else if (control is NSActionCell)
                ((NSActionCell)control).OnActivated();
            var owner = control.NibOwner;
            if (owner == null || control.NibOutletName == null)
                return;
            var export = ExportsGet(owner.GetType()).FirstOrDefault(item => NameNormalize(item.Key) == NameNormalize(control.NibOutletName));
            if (export.Value != null)
                MethodInvoke(export.Value, owner, control);
        }

        internal static void SelectorSend(NSObject target, string selector, NSAlert alert, int returnCode, IntPtr contextInfo)
        {
            var method = ExportFind(target.GetType(), selector);
            if (method == null)
                return;
            var args = method.GetParameters().Select(parameter =>
                parameter.ParameterType == typeof(int) ? returnCode
                : parameter.ParameterType == typeof(IntPtr) ? contextInfo
                : (object)alert).ToArray();
            MethodInvoke(method, target, args);
        }

        /// <summary>The application delegate's validateMenuItem: decides, as Cocoa's menu validation asks it.</summary>
        internal static bool MenuItemValidate(NSMenuItem item)
        {
            // Cocoa asks the menu item's own target to validate it; here only the application
            // delegate is asked, and without its validateMenuItem: the item's Enabled decides.
            var appDelegate = NSApplication.SharedApplication.Delegate;
            var method = appDelegate == null ? null : ExportFind(appDelegate.GetType(), "validateMenuItem:");
            return method == null ? item.Enabled : (bool)MethodInvoke(method, appDelegate, item);
        }

        static bool IsEnabled(NSObject item)
        {
            if (item is NSControl)
                return ((NSControl)item).Enabled;
            if (item is NSCell)
                return ((NSCell)item).Enabled;
            if (item is NSMenuItem)
                return MenuItemValidate((NSMenuItem)item);
            return true;
        }

        #endregion

        #region Gestures

        static bool IsGesture(string line)
        {
            var verb = line.Trim().Split(' ')[0];
            return _gestures.Contains(verb);
        }

        static void LineHandle(string line)
        {
            if (string.IsNullOrWhiteSpace(line))
                return;
            if (IsGesture(line))
            {
                GestureRun(line);
                return;
            }
            var sheet = _sheets.LastOrDefault(item => item.Key is NSAlert || item.Key is NSSavePanel).Key;
            if (sheet is NSAlert)
                AlertAnswer((NSAlert)sheet, line);
            else if (sheet is NSSavePanel)
                ((NSSavePanel)sheet).Answer(line);
            else
                Print("error: unknown gesture: {0}", line);
        }

        static void GestureRun(string line)
        {
            var words = line.Trim().Split(new[] { ' ' }, 3, StringSplitOptions.RemoveEmptyEntries);
            var verb = words[0];
            var name = words.Length > 1 ? words[1] : null;
            var rest = words.Length > 2 ? words[2] : string.Empty;
            switch (verb)
            {
                case "show":
                    Print(ShowTextGet());
                    return;
                case "wait":
                    _waitText = line.Trim().Substring(verb.Length).Trim();
                    _waitEnd = DateTime.UtcNow.AddSeconds(WaitSeconds);
                    _waitNextCheck = DateTime.MinValue;
                    return;
                case "quit":
                    NSApplication.SharedApplication.Terminate(null);
                    return;
                case "action":
                    if (name == null)
                        Print("error: action needs a selector");
                    else
                        ActionSend(name, string.IsNullOrWhiteSpace(rest) ? null : rest.Trim());
                    return;
            }
            var target = name == null ? null : OutletFind(name);
            if (target == null)
            {
                Print("error: no outlet {0}", name);
                return;
            }
            if (!IsEnabled(target))
            {
                Print("error: {0} is disabled", name);
                return;
            }
            switch (verb)
            {
                case "set":
                    TextSet(target, rest);
                    break;
                case "state":
                    StateSet(target, rest.Trim());
                    break;
                case "select":
                    Select(target, rest.Trim());
                    break;
                case "click":
                    Click(target);
                    break;
            }
        }

        static void TextSet(NSObject target, string text)
        {
            if (target is NSTextField)
            {
                ((NSTextField)target).StringValue = text;
                ((NSTextField)target).OnChanged();
            }
            else if (target is NSTextView)
            {
                ((NSTextView)target).Value = text;
                ((NSTextView)target).OnTextDidEndEditing();
            }
            else if (target is NSControl)
            {
                ((NSControl)target).StringValue = text;
                Click(target);
            }
            else if (target is NSCell)
                ((NSCell)target).StringValue = text;
            else if (target is WebKit.WebView)
                ((WebKit.WebView)target).ScriptResultSet(text);
            else
                Print("error: {0} takes no text", target.NibOutletName);
        }

        static void StateSet(NSObject target, string value)
        {
            var table = target as NSTableView;
            var row = table == null || value.LastIndexOf(' ') < 0 ? null : value.Substring(0, value.LastIndexOf(' ')).Trim();
            if (row != null)
                value = value.Substring(value.LastIndexOf(' ') + 1);
            NSCellStateValue state;
            if (!Enum.TryParse(value, true, out state))
            {
                Print("error: state is on, off or mixed");
                return;
            }
            if (row != null)
                RowStateSet(table, row, state);
            else if (target is NSButton)
                ((NSButton)target).State = state;
            else if (target is NSCell)
                ((NSCell)target).State = state;
            else
            {
                Print("error: {0} has no state", target.NibOutletName);
                return;
            }
            Click(target);
        }

        /// <summary>`state <table> <row index|text> on|off`: a click on the row's checkbox, in the first visible column whose value is a number.</summary>
        static void RowStateSet(NSTableView table, string row, NSCellStateValue state)
        {
            var index = RowFind(table, row);
            if (index < 0)
                return;
            var outline = table as NSOutlineView;
            var item = outline == null ? null : outline.RowsGet()[index].Key;
            var column = table.Columns.FirstOrDefault(entry => !entry.Hidden && (outline == null
                ? table.Source.GetObjectValue(table, entry, index) : outline.DataSource.GetObjectValue(outline, entry, item)) is NSNumber);
            var cell = column == null || outline == null || outline.Delegate == null ? null : outline.Delegate.GetCell(outline, column, item);
            if (column == null || (cell != null && !cell.Enabled))
            {
                Print(column == null ? "error: {0} row {1} has no checkbox" : "error: {0} row {1} is disabled", table.NibOutletName, row);
                return;
            }
            if (outline != null)
                outline.DataSource.SetObjectValue(outline, new NSNumber(state == NSCellStateValue.On), column, item);
            else
                table.Source.SetObjectValue(table, new NSNumber(state == NSCellStateValue.On), column, index);
        }

        /// <summary>A table row by its index or a text in it; -1, with an error printed, when there is no such row.</summary>
        static int RowFind(NSTableView table, string row)
        {
            var rows = TableRowsGet(table);
            int index;
            if (!int.TryParse(row, out index))
                index = rows.FindIndex(item => item.Contains(row));
            if (index >= 0 && index < rows.Count)
                return index;
            Print("error: {0} has no row {1}", table.NibOutletName, row);
            return -1;
        }

        static void Select(NSObject target, string value)
        {
            int index;
            var isIndex = int.TryParse(value, out index);
            var popup = target as NSPopUpButton;
            var table = target as NSTableView;
            var tabView = target as NSTabView;
            if (popup != null)
            {
                var items = popup.Items();
                var item = isIndex && index >= 0 && index < items.Length ? items[index] : items.FirstOrDefault(entry => entry.Title == value);
                if (item == null)
                {
                    Print("error: {0} has no item {1}", target.NibOutletName, value);
                    return;
                }
                popup.SelectItem(item);
                Click(popup);
            }
            else if (table != null)
            {
                index = RowFind(table, value);
                if (index < 0)
                    return;
                // A double-click on the row: clicked (in its last column), then the action and double action.
                table.ClickedRow = index;
                table.ClickedColumn = Math.Max(table.ColumnCount - 1, 0);
                Click(table);
                table.OnDoubleClick();
            }
            else if (tabView != null && isIndex)
                tabView.SelectAt(index);
            else
                Print("error: {0} has nothing to select", target.NibOutletName);
        }

        #endregion

        #region Show

        /// <summary>One entry of what `show` prints: an outlet (or a header when Name is null) at a depth.</summary>
        class Entry
        {
            public NSObject Owner;
            public string Name;
            public NSObject Value;
            public int Depth;
            public bool IsHidden;
        }

        static NSWindow ShownWindowGet()
        {
            var app = NSApplication.SharedApplication;
            var sheet = _sheets.Select(item => item.Key).OfType<NSWindow>().LastOrDefault(item => !(item is NSSavePanel));
            return app.ModalWindow ?? sheet ?? _keyWindow ?? Windows().FirstOrDefault(item => item.IsVisible && item.WindowController != null);
        }

        static List<Entry> EntriesGet()
        {
            var result = new List<Entry>();
            var seen = new HashSet<NSObject>();
            var appDelegate = NSApplication.SharedApplication.Delegate;
            if (appDelegate != null)
            {
                result.Add(new Entry { Owner = appDelegate });
                EntriesAdd(result, appDelegate, 1, false, seen);
            }
            var window = ShownWindowGet();
            if (window != null && window.WindowController != null)
            {
                result.Add(new Entry { Owner = window.WindowController, IsHidden = !window.IsVisible });
                EntriesAdd(result, window.WindowController, 1, !window.IsVisible, seen);
            }
            return result;
        }

        static void EntriesAdd(List<Entry> result, NSObject owner, int depth, bool isHidden, HashSet<NSObject> seen)
        {
            if (!seen.Add(owner))
                return;
            foreach (var outlet in OutletValuesGet(owner))
            {
                var hidden = isHidden || (outlet.Value is NSView && ((NSView)outlet.Value).Hidden);
                result.Add(new Entry { Owner = owner, Name = outlet.Key, Value = outlet.Value, Depth = depth, IsHidden = hidden });
                var view = outlet.Value as NSView;
                if (view != null)
                    SubviewEntriesAdd(result, view, depth + 1, hidden, seen);
            }
        }

        /// <summary>Views placed in a view at run time: a view controller's view or a custom view shows its outlets.</summary>
        static void SubviewEntriesAdd(List<Entry> result, NSView view, int depth, bool isHidden, HashSet<NSObject> seen)
        {
            foreach (var subview in view.Subviews)
            {
                var hidden = isHidden || subview.Hidden;
                NSObject owner = subview.ViewController;
                if (owner == null && IsCustom(subview.GetType()) && OutletsGet(subview.GetType()).Length > 0)
                    owner = subview;
                if (owner != null && !seen.Contains(owner))
                {
                    result.Add(new Entry { Owner = owner, Depth = depth, IsHidden = hidden });
                    EntriesAdd(result, owner, depth + 1, hidden, seen);
                    if (owner != subview && IsCustom(subview.GetType()))
                        EntriesAdd(result, subview, depth + 1, hidden, seen);
                }
                else if (owner == null)
                    SubviewEntriesAdd(result, subview, depth, hidden, seen);
            }
        }

        /// <summary>A named outlet: first one in view, then any shown, then any live object's; "Class.Outlet" picks the owner.</summary>
        static NSObject OutletFind(string name)
        {
            string className = null;
            var dot = name.LastIndexOf('.');
            if (dot > 0)
            {
                className = name.Substring(0, dot);
                name = name.Substring(dot + 1);
            }
            Func<NSObject, bool> ownerMatches = owner => className == null || owner.GetType().Name == className;
            var entries = EntriesGet().Where(item => item.Name == name && item.Value != null && ownerMatches(item.Owner)).ToList();
            var entry = entries.FirstOrDefault(item => !item.IsHidden) ?? entries.FirstOrDefault();
            if (entry != null)
                return entry.Value;
            return LiveObjects().Where(ownerMatches).SelectMany(OutletValuesGet).FirstOrDefault(item => item.Key == name && item.Value != null).Value;
        }

        static string ShowTextGet()
        {
            var lines = new List<string>();
            foreach (var entry in EntriesGet())
            {
                var indent = new string(' ', entry.Depth * 2);
                if (entry.Name == null)
                {
                    var window = entry.Owner is NSWindowController ? ((NSWindowController)entry.Owner).Window : null;
                    var kind = entry.Owner is NSApplicationDelegate ? "app" : window != null ? "window" : "view";
                    lines.Add(string.Format("{0}{1}: {2}{3}{4}", indent, kind, entry.Owner.GetType().Name,
                        window == null || string.IsNullOrEmpty(window.Title) ? string.Empty : " \"" + window.Title + "\"",
                        entry.IsHidden ? " [hidden]" : string.Empty));
                    continue;
                }
                lines.Add(string.Format("{0}{1}: {2}{3}{4}", indent, entry.Name, Describe(entry.Value),
                    entry.Value != null && !IsEnabled(entry.Value) ? " [disabled]" : string.Empty,
                    entry.IsHidden || (entry.Value is NSTableColumn && ((NSTableColumn)entry.Value).Hidden) ? " [hidden]" : string.Empty));
                var table = entry.Value as NSTableView;
                if (table != null)
                {
                    var rows = TableRowsGet(table);
                    for (var i = 0; i < rows.Count; i++)
                        lines.Add(string.Format("{0}  {1}[{2}]: {3}", indent, entry.Name, i, rows[i]));
                }
            }
            if (ShownWindowGet() == null)
                lines.Add("window: none");
            foreach (var item in NSStatusBar.SystemStatusBar.Items)
                lines.Add(string.Format("statusItem: {0}{1}", item.ToolTip, item.Image == null ? string.Empty : " image=" + item.Image));
            foreach (var alert in _sheets.Select(item => item.Key).OfType<NSAlert>())
                lines.Add(string.Format("alert: {0} (open)", alert.MessageText));
            return string.Join(Environment.NewLine, lines);
        }

        static string StateName(NSCellStateValue state)
        {
            return state.ToString().ToLowerInvariant();
        }

        static string Describe(NSObject value)
        {
            if (value == null)
                return "(none)";
            if (value is NSPopUpButton)
            {
                var popup = (NSPopUpButton)value;
                return string.Format("{0} {{{1}}}", popup.Title, string.Join(" | ", popup.Items().Select(item => item.Title)));
            }
            if (value is NSButton)
                return string.Format("{0} state={1}", ((NSButton)value).Title, StateName(((NSButton)value).State));
            if (value is NSImageView)
                return ((NSImageView)value).Image == null ? string.Empty : "image=" + ((NSImageView)value).Image;
            if (value is NSTableView)
                return string.Format("rows={0}", ((NSTableView)value).RowCount);
            if (value is NSControl)
                return ((NSControl)value).StringValue;
            if (value is NSTextView)
                return ((NSTextView)value).Value.Replace("\r", string.Empty).Replace("\n", "\\n");
            if (value is NSProgressIndicator)
                return ((NSProgressIndicator)value).IsAnimating ? "busy" : "idle";
            if (value is NSBox)
                return ((NSBox)value).Title;
            if (value is NSTabView)
                return string.Format("tab={0}", ((NSTabView)value).SelectedIndex);
            if (value is NSMenuItem)
                return ((NSMenuItem)value).Title;
            if (value is NSMenu)
                return string.Format("{{{0}}}", string.Join(" | ", ((NSMenu)value).ItemList.Select(item => item.Title)));
            if (value is NSButtonCell)
                return string.Format("{0} state={1}", ((NSCell)value).Title, StateName(((NSCell)value).State));
            if (value is NSCell)
                return ((NSCell)value).Title;
            if (value is NSTableColumn)
                return ((NSTableColumn)value).Identifier;
            if (value is WebKit.WebView)
                return ((WebKit.WebView)value).MainFrameUrl;
            return string.Empty;
        }

        /// <summary>Each row as the user sees it: the visible columns' cells, as the Source, DataSource and Delegate fill them.</summary>
        static List<string> TableRowsGet(NSTableView table)
        {
            var rows = new List<string>();
            var columns = table.Columns.Where(column => !column.Hidden).ToList();
            var outline = table as NSOutlineView;
            if (outline != null)
            {
                foreach (var row in outline.RowsGet())
                {
                    var cells = columns.Select(column =>
                    {
                        var cell = (outline.Delegate == null ? null : outline.Delegate.GetCell(outline, column, row.Key)) ?? CellCreate(column);
                        CellFill(cell, outline.DataSource.GetObjectValue(outline, column, row.Key));
                        if (outline.Delegate != null)
                            outline.Delegate.WillDisplayCell(outline, cell, column, row.Key);
                        return CellDescribe(cell);
                    });
                    rows.Add(new string(' ', row.Value * 2) + string.Join(" | ", cells));
                }
                return rows;
            }
            if (table.Source == null)
                return rows;
            var count = table.Source.GetRowCount(table);
            for (var i = 0; i < count; i++)
            {
                var cells = columns.Select(column =>
                {
                    var view = table.Source.GetViewForItem(table, column, i);
                    if (view is NSTableCellView)
                        return ((NSTableCellView)view).TextField == null ? string.Empty : ((NSTableCellView)view).TextField.StringValue;
                    if (view is NSControl)
                        return ((NSControl)view).StringValue;
                    var cell = CellCreate(column);
                    CellFill(cell, table.Source.GetObjectValue(table, column, i));
                    table.Source.WillDisplayCell(table, cell, column, i);
                    return CellDescribe(cell);
                });
                rows.Add(string.Join(" | ", cells));
            }
            return rows;
        }

        static NSCell CellCreate(NSTableColumn column)
        {
            Type type;
            if (!_dataCells.TryGetValue(column, out type))
                type = typeof(NSButtonCell);
            return (NSCell)Instantiate(type);
        }

        static void CellFill(NSCell cell, NSObject value)
        {
            if (value is NSNumber && cell is NSButtonCell)
                cell.State = ((NSNumber)value).BoolValue ? NSCellStateValue.On : NSCellStateValue.Off;
            else
                cell.Title = value == null ? string.Empty : value.ToString();
        }

        static string CellDescribe(NSCell cell)
        {
            var text = cell.Title;
            if (cell is NSButtonCell && (cell.State != NSCellStateValue.Off || string.IsNullOrEmpty(text)))
                text = "[" + StateName(cell.State) + "]" + (string.IsNullOrEmpty(text) ? string.Empty : " " + text);
            return text;
        }

        #endregion
    }
}
