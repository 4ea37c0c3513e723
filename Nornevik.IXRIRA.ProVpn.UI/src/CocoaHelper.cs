/*
 * Extends AppKit controls with helpers that route dialogs, sheets, file panels and alerts through
 * one parent window, and adds small styling, sorting and progress helpers. The MainWindow property
 * is the shared anchor: it caches the application's main window on first use, hooks that window's
 * sheet begin and end notifications, and returns the running modal window instead whenever there
 * is one. Sheet dialogs raise DialogOpening and DialogClosed through those hooks, while RunModal
 * and StopModal raise the same events directly, so each opening call is expected to be paired with
 * its matching close call. The open and save panels report their outcome through tasks that are
 * completed inside the sheet callback.
 */
using GARVELIN;
using MonoMac.AppKit;
using MonoMac.Foundation;
using MonoMac.WebKit;
using Nornevik.IXRIRA.ProVpn.UI.Properties;
using Nornevik.OSX.Util;
using Nornevik.Util;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using QUALAREN;
using FileManager = Nornevik.OSX.Util.FileManager;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public static class CocoaHelper
	{
		/// <summary>
		/// Carriage return character. A button with this key equivalent responds to the Return key,
		/// and ButtonDefaultActivate finds the default alert button by comparing against this
		/// value.
		/// </summary>
		const string ButtonDefaultKeyEquivalent = "\r";

		/// <summary>
		/// Set on the first successful lookup in MainWindow. While no window of type MainWindow is
		/// open it stays null, and each access repeats the search and throws.
		/// </summary>
		static NSWindow _mainWindow;

		public static NSWindow MainWindow
		{
			get
			{
				if (_mainWindow == null)
				{
					// Picks the first open window that is an instance of the MainWindow class. The
					// sheet handlers are attached only inside this branch, so they are registered
					// once for the cached window.
					_mainWindow = NSApplication.SharedApplication.Windows.FirstOrDefault(item => item is MainWindow);
					if (_mainWindow == null)
					{
						throw new InvalidOperationException("Cannot access main window.");
					}
					_mainWindow.WillBeginSheet += MainWindow_WillBeginSheet;
					_mainWindow.DidEndSheet += MainWindow_DidEndSheet;
				}

				// A running modal window takes precedence, so sheets, panels and event senders use
				// it when one is up; the cached field itself always holds the main window.
				return NSApplication.SharedApplication.ModalWindow ?? _mainWindow;
			}
		}

		#region NSTextField
		public static void ConvertToHyperlink(this NSTextField textFiled, string url)
		{
			// Keeps the field's current text and changes only its styling, through
			// HyperlinkStringCreate.
			textFiled.AttributedStringValue = HyperlinkStringCreate(textFiled.StringValue, url);
		}

		public static NSMutableAttributedString HyperlinkStringCreate(string displayText, string url)
		{
			var mutableAttributedString = new NSMutableAttributedString();

			// Styles the whole display text blue with a single underline (UnderlineStyle = 1).
			mutableAttributedString.Append(new NSAttributedString(displayText, new NSStringAttributes {ForegroundColor = NSColor.Blue, UnderlineStyle = 1}));
			return mutableAttributedString;
		}
		#endregion NSTextField

		/// <summary>
		/// Raised when a sheet begins on the main window and when RunModal starts. Subscribers
		/// receive the current MainWindow value as sender, which is the modal window if one is
		/// running.
		/// </summary>
		public static event EventHandler DialogOpening;
		private static void OnDialogOpening(EventArgs args)
		{
			if (DialogOpening != null)
			{
				DialogOpening(MainWindow, args);
			}
		}

		/// <summary>
		/// Raised when a sheet on the main window ends and when StopModal is called, with the same
		/// sender rule as DialogOpening.
		/// </summary>
		public static event EventHandler DialogClosed;
		private static void OnDialogClosed(EventArgs args)
		{
			if (DialogClosed != null)
			{
				DialogClosed(MainWindow, args);
			}
		}

		/// <summary>
		/// Catches every exception so that a failing DialogOpening subscriber is passed to the
		/// application exception manager instead of escaping from the AppKit sheet notification.
		/// </summary>
		private static void MainWindow_WillBeginSheet(object sender, EventArgs e)
		{
			try
			{
				OnDialogOpening(EventArgs.Empty);
			}
			catch (Exception exception)
			{
                ServiceLocator.ExceptionManager.Handle(exception);
			}
		}

		/// <summary>
		/// Same guard as MainWindow_WillBeginSheet, applied to DialogClosed when a sheet ends.
		/// </summary>
		private static void MainWindow_DidEndSheet(object sender, EventArgs e)
		{
			try
			{
				OnDialogClosed(EventArgs.Empty);
			}
			catch (Exception exception)
			{
				ServiceLocator.ExceptionManager.Handle(exception);
			}
		}

		public static void Show(this NSWindow window)
		{
		    if (window == null)
		    {
		        throw new ArgumentNullException("window");
		    }

		    // Only a hidden window is made key; a window already on screen is just raised.
		    // OrderFrontRegardless then brings it to the front even when the application is not
		    // active.
		    if (!window.IsVisible)
		    {
		        window.MakeKeyAndOrderFront(null);
		    }
			window.OrderFrontRegardless();
		}

		/// <summary>
		/// Shows the main window, attaches this window to MainWindow as a sheet, and returns
		/// without waiting. DialogOpening comes from the WillBeginSheet hook, and the completion
		/// handler orders the sheet off screen once DialogClose ends it.
		/// </summary>
		public static void DialogShowAsync(this NSWindow window)
		{
			Show(MainWindow);
			NSApplication.SharedApplication.BeginSheet(window, MainWindow, () => { window.OrderOut(MainWindow); });
		}

		public static void DialogClose(this NSWindow window)
		{
			// Ending the sheet triggers both the completion handler set in DialogShowAsync and the
			// DidEndSheet hook that raises DialogClosed.
			NSApplication.SharedApplication.EndSheet(window);
		}

		/// <summary>
		/// Blocks in a modal session until StopModal is called and returns that session's response
		/// code. DialogOpening is raised here directly, because a modal window is not a sheet and
		/// so does not pass through the sheet hooks.
		/// </summary>
		public static int RunModal(this NSWindow window)
		{
		    if (window == null)
		    {
		        throw new ArgumentNullException("window");
		    }

		    Show(MainWindow);
			OnDialogOpening(EventArgs.Empty);
			return NSApplication.SharedApplication.RunModalForWindow(window);
		}

		/// <summary>
		/// Shows the window asynchronously in modal mode.
		/// </summary>
		/// <param name="window">The window.</param>
		/// <exception cref="System.ArgumentNullException">window</exception>
		public static void RunModalAsync(this NSWindow window)
		{
		    if (window == null)
		    {
		        throw new ArgumentNullException("window");
		    }

		    // The window is passed as the dispatcher state and cast back inside. The response code
		    // from RunModal is not returned to the caller.
		    ServiceLocator.Dispatcher.Invoke(state => RunModal((NSWindow) state), window);
		}

		public static void StopModal(this NSWindow window)
		{
			// Stops the application's current modal session and raises DialogClosed to pair with
			// the DialogOpening raised in RunModal.
			NSApplication.SharedApplication.StopModal();
			OnDialogClosed(EventArgs.Empty);
		}

		public static void Hide(this NSWindow window)
		{
			window.AssertNotNull("window");
			// NSApplication.Hide hides the whole application; the window is only passed as the
			// sender argument.
			NSApplication.SharedApplication.Hide(window);
		}

		public static void ButtonDefaultActivate(this NSAlert alert)
		{
			if (alert == null)
			{
				throw new ArgumentNullException("alert");
			}

			// Looks for the button whose key equivalent is Return. ButtonsAdd clears every key
			// equivalent, so after it this throws unless KeyEquivalentDefaultSet has been applied
			// to one of the buttons.
			var button = alert.Buttons.FirstOrDefault(item => item.KeyEquivalent == ButtonDefaultKeyEquivalent);
			if (button == null)
			{
				throw new InvalidOperationException("NSAlert object does not have a default button.");
			}

			button.PerformClick(alert.Window);
		}

		// MARK: Proper set dialog ownership.
		public static int RunSheetModal(this NSAlert alert)
		{
			if (alert == null)
			{
				throw new ArgumentNullException("alert");
			}
			// Runs the alert as a sheet on MainWindow, or on the running modal window, and returns
			// the clicked button's response code.
			return alert.RunSheetModal(MainWindow);
		}

		public static int RunSheetModalWithTimer(this NSAlert alert, Action timerAction)
		{
			if (alert == null)
			{
				throw new ArgumentNullException("alert");
			}

			if (timerAction == null)
			{
				throw new ArgumentNullException("timerAction");
			}

			int response;
			// The repeating one-second timer is added in ModalPanel mode so that it still fires
			// while the alert runs as a modal sheet here. It is invalidated as soon as the alert
			// returns, so timerAction runs only while the alert is shown.
			using (var timer = NSTimer.CreateRepeatingTimer(1, timerAction.Invoke))
			{
				NSRunLoop.Current.AddTimer(timer, NSRunLoopMode.ModalPanel);
				response = alert.RunSheetModal(MainWindow);
				timer.Invalidate();
			}

			return response;
		}

		public static void ButtonsAdd(this NSAlert alert, MessageBoxButtons buttons)
		{
			if (alert == null)
			{
				throw new ArgumentNullException("alert");
			}

		    // Button titles are the DialogResult member names, such as "OK" and "Cancel", and
		    // NSAlert reports responses by button position, so the order here decides which
		    // response means what. YesNo adds No first, while YesNoCancel adds Yes first.
		    switch (buttons)
			{
				case MessageBoxButtons.OK:
					alert.AddButton(GARVELIN.DialogResult.OK.ToString());
					break;

				case MessageBoxButtons.OKCancel:
					alert.AddButton(GARVELIN.DialogResult.OK.ToString());
		            alert.AddButton(GARVELIN.DialogResult.Cancel.ToString());
		            break;

				case MessageBoxButtons.YesNo:
					alert.AddButton(GARVELIN.DialogResult.No.ToString());
					alert.AddButton(GARVELIN.DialogResult.Yes.ToString());
					break;

				case MessageBoxButtons.YesNoCancel:
					alert.AddButton(GARVELIN.DialogResult.Yes.ToString());
					alert.AddButton(GARVELIN.DialogResult.No.ToString());
					alert.AddButton(GARVELIN.DialogResult.Cancel.ToString());
					break;

				case MessageBoxButtons.RetryCancel:
					alert.AddButton(GARVELIN.DialogResult.Retry.ToString());
					alert.AddButton(GARVELIN.DialogResult.Cancel.ToString());
					break;

				case MessageBoxButtons.AbortRetryIgnore:
					alert.AddButton(GARVELIN.DialogResult.Abort.ToString());
					alert.AddButton(GARVELIN.DialogResult.Retry.ToString());
					alert.AddButton(GARVELIN.DialogResult.Ignore.ToString());
					break;

				default:
					throw new ArgumentOutOfRangeException("buttons");
			}

			// NSAlert assigns Return to the first button and Escape to a button titled Cancel.
			// Clearing all of them means no key press answers the alert until a default key is set
			// again.
			foreach (var button in alert.Buttons)
			{
				button.KeyEquivalentRemove();
			}
		}

		/// <summary>
		/// Shows a file-open sheet that starts in the system Applications directory and accepts
		/// only files of the allowed types. The returned task completes when the sheet closes, with
		/// IsCancelled true for any result other than Ok.
		/// </summary>
		public static Task<FileDialogResult> OpenFileDialogShow(string[] AllowedFileTypes, string[] RestrictedFileNames)
		{
			var openPanel = new NSOpenPanel
				{
                    DirectoryUrl = new NSUrl(FileManager.SystemApplicationsDirectory),
				    CanChooseFiles = true,
				    CanChooseDirectories = false,
				    AllowedFileTypes = AllowedFileTypes
				};

			// A null array makes the HashSet constructor throw ArgumentNullException. Matching
			// uses the lowercased name without its extension, so entries must be lowercase and
			// have no extension: "/Applications/Example.app" becomes "example" and is disabled
			// only if "example" is in the set.
			var restrictedFileNames = new HashSet<string>(RestrictedFileNames);
			openPanel.ShouldEnableUrl += (panel, url) =>
			{
				var filename = Path.GetFileNameWithoutExtension(url.Path.ToLower());
				return !restrictedFileNames.Contains(filename);
			};

			var taskSource = new TaskCompletionSource<FileDialogResult>();
			openPanel.BeginSheet(MainWindow, result =>
			{
				openPanel.OrderOut(MainWindow);
                // With no chosen URL the path is null. Path.GetFileNameWithoutExtension(null)
                // returns null, so both Filename and FilePath are null in that case.
                var filePath = openPanel.Url == null ? null : openPanel.Url.Path;
			    taskSource.SetResult(new FileDialogResult(result != (int) NSPanelButtonType.Ok,
				                                          Path.GetFileNameWithoutExtension(filePath), filePath));
			});

			return taskSource.Task;
		}

		public static Task<SaveFileDialogResult> SaveFileDialogShow(string defaultFileName)
		{
			var savePanel = new NSSavePanel();
			savePanel.DirectoryUrl = new NSUrl(FileManager.UserDocumentsPathGet());
			savePanel.NameFieldStringValue = defaultFileName;

			var taskSource = new TaskCompletionSource<SaveFileDialogResult>();
			// Follows the same sheet-and-task pattern as OpenFileDialogShow, starting in the
			// user's documents folder with the given default name; IsCancelled is true unless the
			// result is Ok.
			savePanel.BeginSheet(MainWindow, result =>
			{
				savePanel.OrderOut(MainWindow);

				var filePath = savePanel.Url == null ? null : savePanel.Url.Path;
				taskSource.SetResult(new SaveFileDialogResult(result != (int) NSPanelButtonType.Ok, filePath));
			});

			return taskSource.Task;
		}

		#region NSTableView Sorting
		/// <summary>
		/// Gives each column an ascending prototype descriptor keyed by its identifier, which lets
		/// a click on the column header sort by that column; SortingDisable removes these
		/// descriptors again.
		/// </summary>
		public static void SortingEnable(this NSTableView tableView)
		{
			if (tableView == null)
			{
				throw new ArgumentNullException("tableView");
			}

			foreach (var column in tableView.TableColumns() as IEnumerable<NSTableColumn>)
			{
				column.SortDescriptorPrototype = new NSSortDescriptor(column.Identifier, true);
			}
		}

		public static void SortingDisable(this NSTableView tableView)
		{
			if (tableView == null)
			{
				throw new ArgumentNullException("tableView");
			}

			foreach (var column in tableView.TableColumns() as IEnumerable<NSTableColumn>)
			{
				column.SortDescriptorPrototype = null;
			}
		}

		public static void Sort(this NSTableView tableView, NSTableColumn column, SortDirection sortDirection)
		{
			if (tableView == null)
			{
				throw new ArgumentNullException("tableView");
			}

			if (column == null)
			{
				throw new ArgumentNullException("column");
			}
			
			// Replaces any existing descriptors with a single one, so only one column is sorted at
			// a time. Its key is the column identifier, which SortedColumnGet uses to find the
			// column again.
			tableView.SortDescriptors = new[] {new NSSortDescriptor(column.Identifier, sortDirection == SortDirection.Ascending)};
		}

		public static void SortingRemove(this NSTableView tableView)
		{
			if (tableView == null)
			{
				throw new ArgumentNullException("tableView");
			}

			// Sets an empty array rather than null, so SortedColumnGet and SortDirectionGet find
			// no first descriptor and return null.
			tableView.SortDescriptors = new NSSortDescriptor[] {};
		}

		public static NSTableColumn SortedColumnGet(this NSTableView tableView)
		{
			if (tableView == null)
			{
				throw new ArgumentNullException("tableView");
			}

			NSTableColumn column = null;
			// Only the first, primary descriptor counts. The column is found by matching its
			// Identifier to the descriptor's Key, and the result is null when no column matches.
			var sortDescriptor = tableView.SortDescriptors.FirstOrDefault();
			if (sortDescriptor != null)
			{
				column = tableView.TableColumns().FirstOrDefault(item => ((NSTableColumn) item).Identifier == sortDescriptor.Key);
			}

			return column;
		}

		public static SortDirection? SortDirectionGet(this NSTableView tableView)
		{
			if (tableView == null)
			{
				throw new ArgumentNullException("tableView");
			}

			SortDirection? direction = null;
			var sortDescriptor = tableView.SortDescriptors.FirstOrDefault();
			if (sortDescriptor != null)
			{
				direction = sortDescriptor.Ascending ? SortDirection.Ascending : SortDirection.Descending;
			}

			return direction;
		}
		#endregion NSTableView Sorting

		#region NSImageView
		public static void ImageSet(this NSImageView imageView, string imageFileName)
		{
			if (imageView == null)
			{
				throw new ArgumentNullException("imageView");
			}

			// With no frame and no scaling, the image is drawn at its own size.
			imageView.ImageFrameStyle = NSImageFrameStyle.None;
			imageView.ImageScaling = NSImageScale.None;
			imageView.Image = ResourceManager.ImageGet(imageFileName);
		}
		#endregion NSImageView

		#region NSView
		public static void DrawBackground(this NSView view, RectangleF dirtyRect, string imageFileName)
		{
			if (view == null)
			{
				throw new ArgumentNullException("view");
			}

			if (imageFileName == null)
			{
				throw new ArgumentNullException("imageFileName");
			}

			// Tiles the image as a pattern color, filling only the dirty rectangle.
			var image = ResourceManager.ImageGet(imageFileName);
			var patternColor = NSColor.FromPatternImage(image);
			view.DrawPatternImage(patternColor, dirtyRect);
		}

		static void DrawPatternImage(this NSView view, NSColor patternColor, RectangleF rect)
		{
			view.DrawPatternImage(patternColor, NSBezierPath.FromRect(rect));
		}

		static void DrawPatternImage(this NSView view, NSColor patternColor, NSBezierPath path)
		{
			var graphicsContext = NSGraphicsContext.CurrentContext;
			// Graphics state is saved here and restored after the fill, so the pattern color and
			// phase set in between do not affect later drawing in the same context.
			NSGraphicsContext.GlobalSaveGraphicsState();

			// Pattern phase is measured in window coordinates, so the view's bounds are converted
			// to the window (null target) before being used. This keeps the tiles aligned to the
			// view, whichever part of it is being redrawn.
			var viewBounds = view.ConvertRectToView(view.Bounds, null);
			graphicsContext.PatternPhase = new PointF(viewBounds.Right, viewBounds.Bottom);
			patternColor.Set();
			path.Fill();

			NSGraphicsContext.GlobalRestoreGraphicsState();
		}
		#endregion NSView

		#region NSButton
		public static void ImageSet(this NSButton button, string imageKey)
		{
			button.AssertNotNull("button");

			// No scaling, so the button image is drawn at its own size.
			button.Cell.ImageScale = NSImageScale.None;
			button.Cell.Image = ResourceManager.ImageGet(imageKey);
		}

		public static void KeyEquivalentDefaultSet(this NSButton button)
		{
			if (button == null)
			{
				throw new ArgumentNullException("button");
			}

			// Makes the button respond to the Return key, and marks it as the button that
			// ButtonDefaultActivate looks for.
			button.KeyEquivalent = ButtonDefaultKeyEquivalent;
		}

		public static void KeyEquivalentRemove(this NSButton button)
		{
			if (button == null)
			{
				throw new ArgumentNullException("button");
			}

			// An empty key equivalent means no key press triggers the button.
			button.KeyEquivalent = string.Empty;
		}

		public static void TitleColorSet(this NSButton button, NSColor color)
		{
			// Copies the existing attributed title so its font and other attributes are kept, then
			// applies the color across the whole title length.
			var attributedTitle = new NSMutableAttributedString(button.AttributedTitle);
			attributedTitle.AddAttribute(NSAttributedString.ForegroundColorAttributeName, color, new NSRange(0, button.AttributedTitle.Length));
			button.AttributedTitle = attributedTitle;
		}
		#endregion NSButton

		#region NSPopUpButton
		public static void SelectItem<T>(this NSPopUpButton popUpButton, Func<T, bool> predicate) where T : NSMenuItem
		{
			if (predicate == null)
			{
				throw new ArgumentNullException("predicate");
			}

			if (popUpButton == null)
			{
				throw new ArgumentNullException("popUpButton");
			}

			// Cast<T> throws InvalidCastException if it reaches an item that is not a T before
			// finding a match. When nothing matches, the first item is selected, and with an empty
			// menu null is passed on.
			var item = popUpButton.Items().Cast<T>().FirstOrDefault(predicate) ?? popUpButton.Items().FirstOrDefault();
			popUpButton.SelectItem(item);
		}
		#endregion NSPopUpButton

		#region NSWebView
		public static void InnerMarginRemove(this WebView webView)
		{
			if (webView == null)
			{
				throw new ArgumentNullException("webView");
			}

			// Runs a script in the loaded page that sets the body's margin and padding to zero.
			webView.StringByEvaluatingJavaScriptFromString("document.body.style.margin='0';document.body.style.padding = '0'");
		}

		#endregion NSWebView

		#region NSProgressIndicator
		public static void Show(this NSProgressIndicator progressIndicator, NSObject sender)
		{
			if (progressIndicator == null)
			{
				throw new ArgumentNullException("progressIndicator");
			}

			// Unhides the indicator before starting its animation; Hide does the reverse, stopping
			// the animation before hiding the indicator.
			progressIndicator.Hidden = false;
			progressIndicator.StartAnimation(sender);
		}

		public static void Hide(this NSProgressIndicator progressIndicator, NSObject sender)
		{
			if (progressIndicator == null)
			{
				throw new ArgumentNullException("progressIndicator");
			}

			progressIndicator.StopAnimation(sender);
			progressIndicator.Hidden = true;
		}
		#endregion NSProgressIndicator
	}

	/// <summary>
	/// Immutable result of OpenFileDialogShow. Filename is the chosen file's name without its
	/// extension, and both Filename and FilePath are null when the panel returned no URL.
	/// </summary>
	public class FileDialogResult
	{
		private readonly bool _isCancelled;
		private readonly string _filePath;
		private readonly string _fileName;

		public FileDialogResult(bool isCancelled, string fileName, string filePath)
		{
			_isCancelled = isCancelled;
			_filePath = filePath;
			_fileName = fileName;
		}

		public bool IsCancelled
		{
			get { return _isCancelled; }
		}

		public string FilePath
		{
			get { return _filePath; }
		}

		public string Filename
		{
			get { return _fileName; }
		}
	}

	/// <summary>
	/// Immutable result of SaveFileDialogShow; FilePath is null when the panel returned no URL.
	/// </summary>
	public class SaveFileDialogResult
	{
		private readonly bool _isCancelled;
		private readonly string _filePath;

        public SaveFileDialogResult(bool isCancelled, string filePath)
		{
			_isCancelled = isCancelled;
			_filePath = filePath;
		}

		public bool IsCancelled
		{
			get { return _isCancelled; }
		}

		public string FilePath
		{
			get { return _filePath; }
		}
	}
}
