/*
 * Immutable listing entry pairing a log file path with its session time. The path must not be
 * null; the date is whatever the caller passes, and the manager passes the logged test time in
 * local time, not the file's date.
 */
using System;

namespace QUALAREN.Diagnostics
{
    public class SpeedTestResultLogInfo
    {
        private readonly string _filePath;
        private readonly DateTime _creationDate;

        public SpeedTestResultLogInfo(string filePath, DateTime creationDate)
        {
            if (filePath == null)
            {
                throw new ArgumentNullException("filePath");
            }

            _filePath = filePath;
            _creationDate = creationDate;
        }

        public string FilePath
        {
            get
            {
                return _filePath;
            }
        }

        public DateTime CreationDate
        {
            get
            {
                return _creationDate;
            }
        }
    }
}
