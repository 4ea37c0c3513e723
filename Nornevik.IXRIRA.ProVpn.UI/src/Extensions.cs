/*
 * Converts between .NET values and the Cocoa types the UI binds to. It maps booleans and nullable
 * booleans to and from checkbox cell states, and speed-test and server-selection enums to
 * localized titles from the resource strings. It also converts strings to and from NSString, and
 * formats a DateTime as text through an NSDateFormatter. The plain bool overload of
 * ToCellStateValue widens its argument to bool? and defers to the nullable overload, so only that
 * one method decides the mapping.
 */
using System;
using MonoMac.AppKit;
using MonoMac.Foundation;
using QUALAREN;
using QUALAREN.Diagnostics;

namespace Nornevik.IXRIRA.ProVpn.UI
{
    public static class Extensions
    {
        #region MonoMac.AppKit.NSCellStateValue

        public static NSCellStateValue ToCellStateValue(this bool value)
        {
            return ToCellStateValue((bool?)value);
        }

        public static NSCellStateValue ToCellStateValue(this bool? value)
        {
            // Mixed is the default and survives only when value is null, so null gives Mixed, true
            // gives On and false gives Off.
            var result = NSCellStateValue.Mixed;
            if (value != null)
                result = value.Value ? NSCellStateValue.On : NSCellStateValue.Off;
            return result;
        }

        /// <summary>
        /// Inverse of the nullable ToCellStateValue: Mixed, and any value outside the three listed
        /// cases, leaves result null, so a round trip through both methods keeps true, false and
        /// null.
        /// </summary>
        public static bool? ToNullableOfBoolean(this NSCellStateValue value)
        {
            bool? result = null;
            switch (value)
            {
                case NSCellStateValue.On:
                    result = true;
                    break;
                case NSCellStateValue.Off:
                    result = false;
                    break;
                case NSCellStateValue.Mixed:
                    break;
            }
            return result;
        }

        /// <summary>
        /// Strict form for two-state cells: Mixed, or any value other than On and Off, throws
        /// InvalidOperationException instead of guessing. Callers that may meet a mixed cell should
        /// use ToNullableOfBoolean.
        /// </summary>
        public static bool ToBoolean(this NSCellStateValue value)
        {
            bool result;
            switch (value)
            {
                case NSCellStateValue.On:
                    result = true;
                    break;
                case NSCellStateValue.Off:
                    result = false;
                    break;
                default:
                    throw new InvalidOperationException("Cannot convert NSCellStateValue.Mixed value to boolean type.");
            }
            return result;
        }

        #endregion MonoMac.AppKit.NSCellStateValue

        /// <summary>
        /// Each listed member maps to its resource string; a member added to the enum without a
        /// case here throws NotImplementedException at run time.
        /// </summary>
        public static string ToTitle(this SpeedTestType value)
        {
            string result;
            switch (value)
            {
                case SpeedTestType.PingOnly:
                    result = Properties.Resources.SpeedGuideTestType_Ping;
                    break;
                case SpeedTestType.Express:
                    result = Properties.Resources.SpeedGuideTestType_Express;
                    break;
                case SpeedTestType.Full:
                    result = Properties.Resources.SpeedGuideTestType_Full;
                    break;
                default:
                    throw new NotImplementedException();
            }
            return result;
        }

        /// <summary>
        /// Same pattern as the speed-test overload: an unlisted selection mode throws
        /// NotImplementedException.
        /// </summary>
        public static string ToTitle(this ServerSelectionMode value)
        {
            string result;
            switch (value)
            {
                case ServerSelectionMode.Manual:
                    result = Properties.Resources.ServerSelectionMode_Manual;
                    break;
                case ServerSelectionMode.Random:
                    result = Properties.Resources.ServerSelectionMode_Random;
                    break;
                case ServerSelectionMode.RandomCustom:
                    result = Properties.Resources.ServerSelectionMode_RandomCustom;
                    break;
                default:
                    throw new NotImplementedException();
            }
            return result;
        }

        #region Cocoa

        public static NSNumber ToNumber(this bool value)
        {
            return new NSNumber(value);
        }

        #region NSString

        /// <summary>
        /// Null is rejected with ArgumentNullException before an NSString is built; ToObject below
        /// applies the same check in the other direction.
        /// </summary>
        public static NSString ToNsObject(this string value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            return new NSString(value);
        }

        public static string ToObject(this NSString value)
        {
            if (value == null)
                throw new ArgumentNullException("value");
            return value.ToString();
        }

        #endregion NSString

        /// <summary>
        /// The formatter applies the given date and time styles and is disposed when the using
        /// block ends, after the string has been returned from it. The DateTime reaches it through
        /// the binding's explicit conversion to NSDate.
        /// </summary>
        public static string ToString(this DateTime value, NSDateFormatterStyle dateStyle, NSDateFormatterStyle timeStyle)
        {
            using (var dateFormatter = new NSDateFormatter())
            {
                dateFormatter.DateStyle = dateStyle;
                dateFormatter.TimeStyle = timeStyle;
                return dateFormatter.ToString((NSDate)value);
            }
        }

        #endregion Cocoa
    }
}
