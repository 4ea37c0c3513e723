/*
 * Keeps a list of IP history records in memory and mirrors it in a tab-delimited file under the
 * app-managed data folder. The constructor loads any existing lines. Each add appends to both the
 * list and the file, and Clear empties both; either change raises IpHistoryItemsCountChanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using QUALAREN;

namespace QUALAREN
{
    public class IPHistoryManager
    {
        private readonly List<IPHistoryItem> _ipHistoryItemCollection;
        private readonly String _ipHistoryFile;
        private String _ipHistoryFilePath;

        public IPHistoryManager(String ipHistoryFile)
        {
            if (ipHistoryFile == null)
            {
                throw new ArgumentNullException("ipHistoryFile");
            }

            if (ipHistoryFile.Length == 0)
            {
                throw new ArgumentException("ipHistoryFile string is empty");
            }

            _ipHistoryFile = ipHistoryFile;

            _ipHistoryItemCollection = new List<IPHistoryItem>();
            // The path is fixed at construction, and every later load and write uses it.
            _ipHistoryFilePath = Path.Combine(ServiceLocator.EnvironmentManager.AppDataPathGet(AppDataManagementType.ManagedByApp), _ipHistoryFile);

            LoadDataFromFile();
        }

        public String IpHistoryFilePath
        {
            get { return _ipHistoryFilePath; }
        }

        public event EventHandler IpHistoryItemsCountChanged = delegate { };

        /// <summary>
        /// Handler exceptions go to the exception manager, so a failing subscriber does not break
        /// IPHistoryItemAdd or Clear after their change has been made.
        /// </summary>
        private void OnIpHistoryItemsCountChanged(EventArgs args)
        {
            try
            {
                IpHistoryItemsCountChanged(this, args);
            }
            catch (Exception e)
            {
                ServiceLocator.ExceptionManager.Handle(e);
            }
        }

        public int IPHistoryItemsCount()
        {
            return _ipHistoryItemCollection.Count;
        }

        public void IPHistoryItemAdd(DateTime timestamp, String serverName, String ipAddress, String countryCode)
        {
            var item = new IPHistoryItem(timestamp, serverName, ipAddress, countryCode);
            _ipHistoryItemCollection.Add(item);
            // The list changes first, so if the append throws, the item stays in memory but is
            // missing from the file.
            IPHistoryItemPersist(item);

            OnIpHistoryItemsCountChanged(EventArgs.Empty);
        }

        public IPHistoryItem IPHistoryItemGet(int row)
        {
            // Valid rows run from 0 to Count-1. With 3 items, row 3 throws; with none, every row
            // throws.
            if ((row < 0) || (row > _ipHistoryItemCollection.Count-1))
            {
                throw new ArgumentOutOfRangeException("row");
            }

            return _ipHistoryItemCollection[row];
        }

        public void Clear()
        {
            _ipHistoryItemCollection.Clear();
            // File.Delete does nothing when the file is absent, so Clear also works before any
            // item has been saved.
            File.Delete(_ipHistoryFilePath);

            OnIpHistoryItemsCountChanged(EventArgs.Empty);
        }

        private void LoadDataFromFile()
        {
            if (File.Exists(_ipHistoryFilePath))
            {
                IEnumerable<String> lines = File.ReadLines(_ipHistoryFilePath);

                foreach (string line in lines)
                {
                    string[] parts = line.Split('\t');
                    // The timestamp is ISO 8601, which the current culture parses whatever it is,
                    // as it does a line written in that culture; a line with fewer than four
                    // fields throws here.
                    var dateTime = Convert.ToDateTime(parts[0]);
                    // The file columns are timestamp, country, server, address, while the
                    // constructor takes server, address, country; the indexes are reordered to
                    // match ToTabDelimitedString.
                    var item = new IPHistoryItem(dateTime, parts[2], parts[3], parts[1]);
                    _ipHistoryItemCollection.Add(item);
                }
            }
        }

        private void IPHistoryItemPersist(IPHistoryItem item)
        {
            var text = IPHistoryItem.ToTabDelimitedString(item) + Environment.NewLine;

            // AppendAllText creates the file on the first add.
            File.AppendAllText(_ipHistoryFilePath, text);
        }
    }
}
