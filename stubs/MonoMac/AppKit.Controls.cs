// A plain stand-in for Cocoa's AppKit views, controls, cells, menus and drawing types under the MonoMac names
// (MonoMac.AppKit), which do not exist on Linux: only the types and members the project uses. Controls hold
// their values; there is no screen, so drawing does nothing. Users act on them through Host.cs's gestures.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using MonoMac.Foundation;

namespace MonoMac.AppKit
{
    public enum NSCellStateValue
    {
        Mixed = -1,
        Off = 0,
        On = 1
    }

    public enum NSImageScale
    {
        ProportionallyDown = 0,
        None = 2,
        ProportionallyUpOrDown = 3
    }

    public enum NSImageFrameStyle
    {
        None = 0
    }

    public enum NSTextAlignment
    {
        Right = 1
    }

    public enum NSTableViewSelectionHighlightStyle
    {
        None = -1
    }

    public class NSResponder : NSObject
    {
        internal NSResponder()
        {
        }

        internal NSResponder(IntPtr handle) : base(handle)
        {
        }

        internal NSResponder(NSCoder coder) : base(coder)
        {
        }

        public virtual bool BecomeFirstResponder()
        {
            return true;
        }
    }

    public class NSView : NSResponder
    {
        readonly List<NSView> _subviews = new List<NSView>();
        internal NSView Superview;
        /// <summary>The view controller whose View this is.</summary>
        internal NSViewController ViewController;

        internal NSView()
        {
        }

        public NSView(NSCoder coder) : base(coder)
        {
        }

        public NSView(IntPtr handle) : base(handle)
        {
        }

        public bool Hidden { get; set; }

        public string Identifier { get; set; }

        public RectangleF Frame { get; set; }

        public RectangleF Bounds
        {
            get { return new RectangleF(PointF.Empty, Frame.Size); }
            // Setting Bounds here resizes the Frame and drops the given origin, unlike Cocoa,
            // where setting the bounds changes the view's own coordinate system and leaves its
            // frame as it was.
            set { Frame = new RectangleF(Frame.Location, value.Size); }
        }

        public NSView[] Subviews
        {
            get { return _subviews.ToArray(); }
        }

        public NSScrollView EnclosingScrollView
        {
            get
            {
                var view = Superview;
                while (view != null && !(view is NSScrollView))
                    view = view.Superview;
                return (NSScrollView)view;
            }
        }

        public void AddSubview(NSView view)
        {
            if (view.Superview != null)
                view.Superview._subviews.Remove(view);
            _subviews.Add(view);
            view.Superview = this;
        }

        public void ReplaceSubviewWith(NSView oldView, NSView newView)
        {
            var index = _subviews.IndexOf(oldView);
            if (index < 0 || newView == oldView)
                return;
            if (newView.Superview != null)
                newView.Superview._subviews.Remove(newView);
            _subviews[index] = newView;
            oldView.Superview = null;
            newView.Superview = this;
        }

        /// <summary>Frames are kept in one coordinate space: each view's frame origin is added on the way up.</summary>
        public RectangleF ConvertRectToView(RectangleF rect, NSView view)
        {
            var result = rect;
            for (var current = this; current != null && current != view; current = current.Superview)
                result.Offset(current.Frame.Location);
            return result;
        }

        /// <summary>There is no screen to draw on.</summary>
        public virtual void DrawRect(RectangleF dirtyRect)
        {
        }
    }

    public class NSControl : NSView
    {
        string _stringValue = string.Empty;

        internal NSControl()
        {
            Enabled = true;
        }

        internal NSControl(IntPtr handle) : base(handle)
        {
            Enabled = true;
        }

        internal NSControl(NSCoder coder) : base(coder)
        {
            Enabled = true;
        }

        public event EventHandler Activated;

        public bool Enabled { get; set; }

        public string StringValue
        {
            get { return _stringValue; }
            set { _stringValue = value ?? string.Empty; }
        }

        public NSAttributedString AttributedStringValue
        {
            get { return new NSAttributedString(StringValue); }
            set { StringValue = value == null ? string.Empty : value.ToString(); }
        }

        public int IntValue
        {
            get
            {
                int result;
                double number;
                if (int.TryParse(StringValue, out result))
                    return result;
                return double.TryParse(StringValue, out number) ? (int)number : 0;
            }
            set { StringValue = value.ToString(); }
        }

        public int IntegerValue
        {
            get { return IntValue; }
            set { IntValue = value; }
        }

        /// <summary>A click: Activated, then the action the nib binds to this control.</summary>
        public void PerformClick(NSObject sender)
        {
            Host.Click(this);
        }

        internal void OnActivated()
        {
            var handler = Activated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        public void SizeToFit()
        {
            Frame = new RectangleF(Frame.Location, new NSAttributedString(StringValue).Size);
        }
    }

    public class NSButton : NSControl
    {
        NSButtonCell _cell;
        string _title = string.Empty;

        internal NSButton()
        {
        }

        public bool AllowsMixedState { get; set; }

        public NSCellStateValue State { get; set; }

        public NSImage Image { get; set; }

        public NSImage AlternateImage { get; set; }

        public string KeyEquivalent { get; set; }

        public virtual string Title
        {
            get { return _title; }
            set { _title = value ?? string.Empty; }
        }

        public NSAttributedString AttributedTitle
        {
            get { return new NSAttributedString(Title); }
            set { Title = value == null ? string.Empty : value.ToString(); }
        }

        public NSButtonCell Cell
        {
            get
            {
                if (_cell == null)
                    _cell = new NSButtonCell();
                return _cell;
            }
            set { _cell = value; }
        }
    }

    public class NSPopUpButton : NSButton
    {
        NSMenu _menu = new NSMenu();
        NSMenuItem _selectedItem;

        internal NSPopUpButton()
        {
        }

        public NSMenu Menu
        {
            get { return _menu; }
            set { _menu = value; }
        }

        /// <summary>The first item stays selected until another is chosen, as in Cocoa.</summary>
        public NSMenuItem SelectedItem
        {
            get
            {
                if (_selectedItem == null || !_menu.ItemList.Contains(_selectedItem))
                    _selectedItem = _menu.ItemList.FirstOrDefault();
                return _selectedItem;
            }
        }

        public NSCell SelectedCell
        {
            get
            {
                var item = SelectedItem;
                return new NSCell { Title = item == null ? string.Empty : item.Title };
            }
        }

        public override string Title
        {
            get { return SelectedItem == null ? string.Empty : SelectedItem.Title; }
            // The stub ignores a title that is set, unlike Cocoa, where setting a pop-up button's
            // title selects the item with that title and adds one if none exists.
            set { }
        }

        public NSMenuItem[] Items()
        {
            return _menu.ItemList.ToArray();
        }

        public void AddItem(string title)
        {
            // A title already in the menu leaves the menu unchanged here, unlike Cocoa, which
            // removes the existing item and adds the new one at the end.
            if (_menu.ItemList.Any(item => item.Title == title))
                return;
            _menu.AddItem(new NSMenuItem { Title = title });
        }

        public void RemoveAllItems()
        {
            _menu.RemoveAllItems();
            _selectedItem = null;
        }

        public void SelectItem(NSMenuItem item)
        {
            _selectedItem = item;
        }

        public void SelectItem(string title)
        {
            _selectedItem = _menu.ItemList.FirstOrDefault(item => item.Title == title);
        }
    }

    public class NSTextField : NSControl
    {
        NSTextFieldCell _cell;

        internal NSTextField()
        {
            Editable = true;
        }

        public event EventHandler Changed;

        public bool Editable { get; set; }

        public NSColor BackgroundColor { get; set; }

        public NSColor TextColor { get; set; }

        public NSTextFieldCell Cell
        {
            get
            {
                if (_cell == null)
                    _cell = new NSTextFieldCell();
                return _cell;
            }
            set { _cell = value; }
        }

        internal void OnChanged()
        {
            var handler = Changed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class NSSecureTextField : NSTextField
    {
        internal NSSecureTextField()
        {
        }
    }

    public class NSSearchField : NSTextField
    {
        internal NSSearchField()
        {
        }
    }

    public class NSImageView : NSControl
    {
        internal NSImageView()
        {
        }

        public NSImage Image { get; set; }

        public NSImageFrameStyle ImageFrameStyle { get; set; }

        public NSImageScale ImageScaling { get; set; }
    }

    public class NSStepper : NSControl
    {
        internal NSStepper()
        {
        }

        public double MaxValue { get; set; }

        public double MinValue { get; set; }
    }

    public class NSMatrix : NSControl
    {
        internal NSMatrix()
        {
        }
    }

    public class NSBox : NSView
    {
        internal NSBox()
        {
        }

        public NSColor BorderColor { get; set; }

        public string Title { get; set; }
    }

    public class NSScrollView : NSView
    {
        internal NSScrollView()
        {
        }

        public bool AutohidesScrollers { get; set; }
    }

    public class NSProgressIndicator : NSView
    {
        internal bool IsAnimating;

        public NSProgressIndicator()
        {
        }

        public bool Indeterminate { get; set; }

        public double MaxValue { get; set; }

        public double MinValue { get; set; }

        public void StartAnimation(NSObject sender)
        {
            IsAnimating = true;
        }

        public void StopAnimation(NSObject sender)
        {
            IsAnimating = false;
        }
    }

    public class NSText : NSView
    {
        internal NSText()
        {
        }
    }

    public class NSTextView : NSText
    {
        string _value = string.Empty;

        internal NSTextView()
        {
        }

        public event EventHandler TextDidEndEditing;

        public string Value
        {
            get { return _value; }
            set { _value = value ?? string.Empty; }
        }

        /// <summary>All the text is always in view here.</summary>
        public void ScrollRangeToVisible(NSRange range)
        {
        }

        /// <summary>As AppKit ends editing with Return: the notification carries NSTextMovement 16.</summary>
        internal void OnTextDidEndEditing()
        {
            var userInfo = new NSDictionary();
            userInfo.Set("NSTextMovement", new NSNumber(16));
            var handler = TextDidEndEditing;
            if (handler != null)
                handler(new NSNotification(userInfo), EventArgs.Empty);
        }
    }

    public class NSTabViewItem : NSObject
    {
    }

    public class NSTabView : NSView
    {
        readonly List<NSTabViewItem> _items = new List<NSTabViewItem>();
        internal int SelectedIndex;

        internal NSTabView()
        {
        }

        public NSTabViewItem[] Items
        {
            get { return _items.ToArray(); }
        }

        internal void Add(NSTabViewItem item)
        {
            _items.Add(item);
        }

        public void Insert(NSTabViewItem item, int index)
        {
            _items.Insert(index, item);
        }

        public void Remove(NSTabViewItem item)
        {
            _items.Remove(item);
        }

        public void SelectAt(int index)
        {
            // The stub only stores the index: it checks no range and asks or tells no tab view
            // delegate, unlike Cocoa, which consults the delegate before selecting and notifies it
            // after.
            SelectedIndex = index;
        }
    }

    public class NSTabViewDelegate : NSObject
    {
        public virtual bool ShouldSelectTabViewItem(NSTabView tabView, NSTabViewItem item)
        {
            return true;
        }

        public virtual void DidSelect(NSTabView tabView, NSTabViewItem item)
        {
        }
    }

    public class NSTableCellView : NSView
    {
        public NSTableCellView()
        {
        }

        public NSImageView ImageView { get; set; }

        public NSTextField TextField { get; set; }
    }

    public class NSTableColumn : NSObject
    {
        internal NSTableColumn()
        {
        }

        public bool Hidden { get; set; }

        public string Identifier { get; set; }

        public NSSortDescriptor SortDescriptorPrototype { get; set; }
    }

    public class NSTableViewSource : NSObject
    {
        public NSTableViewSource()
        {
        }

        public virtual int GetRowCount(NSTableView tableView)
        {
            return 0;
        }

        public virtual NSView GetViewForItem(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            return null;
        }

        public virtual NSObject GetObjectValue(NSTableView tableView, NSTableColumn tableColumn, int row)
        {
            return null;
        }

        public virtual void SetObjectValue(NSTableView tableView, NSObject theObject, NSTableColumn tableColumn, int row)
        {
        }

        public virtual void SortDescriptorsChanged(NSTableView tableView, NSSortDescriptor[] oldDescriptors)
        {
        }

        public virtual void WillDisplayCell(NSTableView tableView, NSObject cell, NSTableColumn tableColumn, int row)
        {
        }
    }

    /// <summary>Rows and cells come from the Source when asked (Host.cs asks for them on `show` and `select`).</summary>
    public class NSTableView : NSControl
    {
        internal readonly List<NSTableColumn> Columns = new List<NSTableColumn>();
        NSSortDescriptor[] _sortDescriptors = new NSSortDescriptor[0];

        internal NSTableView()
        {
            ClickedRow = -1;
            ClickedColumn = -1;
        }

        internal NSTableView(IntPtr handle) : base(handle)
        {
            ClickedRow = -1;
            ClickedColumn = -1;
        }

        internal NSTableView(NSCoder coder) : base(coder)
        {
            ClickedRow = -1;
            ClickedColumn = -1;
        }

        public event EventHandler DoubleClick;

        public NSTableViewSource Source { get; set; }

        public int ClickedRow { get; internal set; }

        public int ClickedColumn { get; internal set; }

        public int ColumnCount
        {
            get { return Columns.Count; }
        }

        public virtual int RowCount
        {
            get { return Source == null ? 0 : Source.GetRowCount(this); }
        }

        public NSTableViewSelectionHighlightStyle SelectionHighlightStyle { get; set; }

        /// <summary>Setting new descriptors tells the Source, as a click on a column header does.</summary>
        public NSSortDescriptor[] SortDescriptors
        {
            get { return _sortDescriptors; }
            set
            {
                var old = _sortDescriptors;
                _sortDescriptors = value ?? new NSSortDescriptor[0];
                if (Source != null)
                    Source.SortDescriptorsChanged(this, old);
            }
        }

        public NSTableColumn[] TableColumns()
        {
            return Columns.ToArray();
        }

        public int FindColumn(NSString identifier)
        {
            return Columns.FindIndex(column => column.Identifier == identifier.ToString());
        }

        /// <summary>A cell view as Interface Builder makes them: a text field and an image view.</summary>
        public NSView MakeView(string identifier, NSObject owner)
        {
            // The stub builds a new cell view on every call and ignores the owner, unlike Cocoa,
            // which reuses views and gives null when nothing is registered for the identifier.
            return new NSTableCellView { Identifier = identifier, TextField = new NSTextField(), ImageView = new NSImageView() };
        }

        /// <summary>Rows are asked for whenever they are shown, so there is nothing cached to drop.</summary>
        public void ReloadData()
        {
        }

        public void ReloadData(NSIndexSet rowIndexes, NSIndexSet columnIndexes)
        {
        }

        /// <summary>
        /// The stub does nothing, since there is no visible area to move.
        /// </summary>
        public void ScrollRowToVisible(int row)
        {
        }

        internal void OnDoubleClick()
        {
            var handler = DoubleClick;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class NSOutlineViewDataSource : NSObject
    {
        public virtual bool ItemExpandable(NSOutlineView outlineView, NSObject item)
        {
            return false;
        }

        public virtual int GetChildrenCount(NSOutlineView outlineView, NSObject item)
        {
            return 0;
        }

        public virtual NSObject GetChild(NSOutlineView outlineView, int childIndex, NSObject item)
        {
            return null;
        }

        public virtual NSObject GetObjectValue(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            return null;
        }

        public virtual void SetObjectValue(NSOutlineView outlineView, NSObject theObject, NSTableColumn tableColumn, NSObject item)
        {
        }
    }

    public class NSOutlineViewDelegate : NSObject
    {
        public virtual NSCell GetCell(NSOutlineView outlineView, NSTableColumn tableColumn, NSObject item)
        {
            return null;
        }

        public virtual void WillDisplayCell(NSOutlineView outlineView, NSObject cell, NSTableColumn tableColumn, NSObject item)
        {
        }
    }

    /// <summary>Rows are the DataSource's items, the children of expanded items following their parent.</summary>
    public class NSOutlineView : NSTableView
    {
        readonly HashSet<NSObject> _expanded = new HashSet<NSObject>();

        public NSOutlineView()
        {
        }

        public NSOutlineView(NSCoder coder) : base(coder)
        {
        }

        public NSOutlineView(NSObjectFlag flag)
        {
        }

        public NSOutlineView(IntPtr handle) : base(handle)
        {
        }

        public NSOutlineViewDataSource DataSource { get; set; }

        public NSOutlineViewDelegate Delegate { get; set; }

        public override int RowCount
        {
            get { return RowsGet().Count; }
        }

        /// <summary>Each row (item, level) in display order.</summary>
        internal List<KeyValuePair<NSObject, int>> RowsGet()
        {
            var rows = new List<KeyValuePair<NSObject, int>>();
            if (DataSource != null)
                RowsAdd(rows, null, 0);
            return rows;
        }

        void RowsAdd(List<KeyValuePair<NSObject, int>> rows, NSObject parent, int level)
        {
            var count = DataSource.GetChildrenCount(this, parent);
            for (var i = 0; i < count; i++)
            {
                var child = DataSource.GetChild(this, i, parent);
                rows.Add(new KeyValuePair<NSObject, int>(child, level));
                if (child != null && _expanded.Contains(child) && DataSource.ItemExpandable(this, child))
                    RowsAdd(rows, child, level + 1);
            }
        }

        public int LevelForRow(int row)
        {
            var rows = RowsGet();
            return row >= 0 && row < rows.Count ? rows[row].Value : -1;
        }

        /// <summary>Rows are 17 points high and columns share 100 points each, indented 16 a level in the first.</summary>
        public virtual RectangleF GetCellFrame(int column, int row)
        {
            var indent = column == 0 ? Math.Max(LevelForRow(row), 0) * 16 : 0;
            return new RectangleF(column * 100 + indent, row * 17, 100 - indent, 17);
        }

        public void ExpandItem(NSObject item)
        {
            // The stub adds any non-null item to the expanded set without checking it or sending
            // notifications, unlike Cocoa, which only expands expandable items; here RowsAdd
            // checks ItemExpandable when the rows are built.
            if (item != null)
                _expanded.Add(item);
        }

        public void CollapseItem(NSObject item)
        {
            if (item != null)
                _expanded.Remove(item);
        }
    }

    public class NSCell : NSObject
    {
        string _title = string.Empty;

        internal NSCell()
        {
            Enabled = true;
        }

        internal NSCell(IntPtr handle) : base(handle)
        {
            Enabled = true;
        }

        internal NSCell(NSCoder coder) : base(coder)
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public NSCellStateValue State { get; set; }

        public NSFont Font { get; set; }

        public NSImage Image { get; set; }

        /// <summary>A cell shows one value: its title and string value are the same text.</summary>
        public string Title
        {
            get { return _title; }
            set { _title = value ?? string.Empty; }
        }

        public string StringValue
        {
            get { return Title; }
            set { Title = value; }
        }

        public NSAttributedString AttributedStringValue
        {
            get { return new NSAttributedString(Title); }
            set { Title = value == null ? string.Empty : value.ToString(); }
        }
    }

    public class NSActionCell : NSCell
    {
        internal NSActionCell()
        {
        }

        internal NSActionCell(IntPtr handle) : base(handle)
        {
        }

        internal NSActionCell(NSCoder coder) : base(coder)
        {
        }

        public event EventHandler Activated;

        internal void OnActivated()
        {
            var handler = Activated;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }
    }

    public class NSButtonCell : NSActionCell
    {
        internal NSButtonCell()
        {
        }

        public NSImage AlternateImage { get; set; }

        public NSImageScale ImageScale { get; set; }
    }

    public class NSTextFieldCell : NSActionCell
    {
        public NSTextFieldCell()
        {
        }

        public NSTextFieldCell(NSCoder coder) : base(coder)
        {
        }

        public NSTextFieldCell(NSObjectFlag flag)
        {
        }

        public NSTextFieldCell(IntPtr handle) : base(handle)
        {
        }

        public virtual RectangleF TitleRectForBounds(RectangleF theRect)
        {
            return theRect;
        }

        /// <summary>There is no screen to draw on.</summary>
        public virtual void DrawInteriorWithFrame(RectangleF cellFrame, NSView inView)
        {
        }
    }

    public class NSMenu : NSObject
    {
        internal readonly List<NSMenuItem> ItemList = new List<NSMenuItem>();

        internal NSMenu()
        {
        }

        public void AddItem(NSMenuItem newItem)
        {
            ItemList.Add(newItem);
        }

        public void RemoveAllItems()
        {
            ItemList.Clear();
        }

        /// <summary>Closing an open menu: none is open while gestures run.</summary>
        public void CancelTracking()
        {
        }

        /// <summary>Asks the application delegate's validateMenuItem: for each item, as Cocoa's menu validation does.</summary>
        public void Update()
        {
            foreach (var item in ItemList)
                item.Enabled = Host.MenuItemValidate(item);
        }
    }

    public class NSMenuItem : NSObject
    {
        string _title = string.Empty;

        public NSMenuItem()
        {
            Enabled = true;
        }

        public bool Enabled { get; set; }

        public NSImage Image { get; set; }

        public string Title
        {
            get { return _title; }
            set { _title = value ?? string.Empty; }
        }
    }

    /// <summary>An image is the file it was read from (or its name); it is never decoded.</summary>
    public class NSImage : NSObject
    {
        internal readonly string Name;

        public NSImage(NSUrl url)
        {
            Name = url.Path;
        }

        public NSImage(string fileName)
        {
            Name = fileName;
        }

        public static NSImage ImageNamed(string name)
        {
            return new NSImage(name);
        }

        public override string ToString()
        {
            return System.IO.Path.GetFileName(Name);
        }
    }

    public static class NSImageName
    {
        public static string CautionIcon
        {
            get { return "NSCaution"; }
        }
    }

    public class NSColor : NSObject
    {
        NSColor()
        {
        }

        /// <summary>
        /// Each color is a new, blank object with no components, so two colors can't be told apart;
        /// in Cocoa these give real, distinct colors.
        /// </summary>
        public static NSColor Blue { get { return new NSColor(); } }

        public static NSColor ControlBackground { get { return new NSColor(); } }

        public static NSColor ControlText { get { return new NSColor(); } }

        public static NSColor DisabledControlText { get { return new NSColor(); } }

        public static NSColor WindowBackground { get { return new NSColor(); } }

        public static NSColor FromPatternImage(NSImage image)
        {
            return new NSColor();
        }

        /// <summary>There is no screen to draw on.</summary>
        public void Set()
        {
        }
    }

    public class NSFont : NSObject
    {
        NSFont()
        {
        }

        public static float SmallSystemFontSize
        {
            get { return 11f; }
        }

        public static NSFont SystemFontOfSize(float fontSize)
        {
            // The size is ignored and the font carries no size or face, unlike Cocoa, which
            // returns a font of the asked size; BoldSystemFontOfSize does the same.
            return new NSFont();
        }

        public static NSFont BoldSystemFontOfSize(float fontSize)
        {
            return new NSFont();
        }
    }

    public class NSGraphicsContext : NSObject
    {
        static readonly NSGraphicsContext _current = new NSGraphicsContext();

        NSGraphicsContext()
        {
        }

        public static NSGraphicsContext CurrentContext
        {
            get { return _current; }
        }

        public PointF PatternPhase { get; set; }

        /// <summary>There is no screen to draw on, so no state to save or restore.</summary>
        public static void GlobalSaveGraphicsState()
        {
        }

        public static void GlobalRestoreGraphicsState()
        {
        }
    }

    public class NSBezierPath : NSObject
    {
        NSBezierPath()
        {
        }

        public static NSBezierPath FromRect(RectangleF rect)
        {
            // The rectangle is ignored and the path holds no geometry, unlike Cocoa, which builds
            // a path outlining the rectangle.
            return new NSBezierPath();
        }

        /// <summary>There is no screen to draw on.</summary>
        public void Fill()
        {
        }
    }

    public class NSParagraphStyle : NSObject
    {
        internal NSParagraphStyle()
        {
        }
    }

    public class NSMutableParagraphStyle : NSParagraphStyle
    {
        public NSMutableParagraphStyle()
        {
        }

        public NSTextAlignment Alignment { get; set; }
    }

    public class NSStringAttributes
    {
        public NSStringAttributes()
        {
        }

        public int UnderlineStyle { get; set; }

        public NSColor ForegroundColor { get; set; }

        public NSFont Font { get; set; }
    }
}
