/*
 * Holds one server's speed-guide state for a table row. Raw ping, speed and score values are used
 * for sorting, and separate display strings are shown in cells. Progress values and completion
 * flags track each test phase. Every display string starts as the "..." placeholder and the score
 * starts at zero.
 */
using System;
using QUALAREN;

namespace Nornevik.IXRIRA.ProVpn.UI
{
	public class SpeedGuideTestServerListItem
	{
		private const string UndefinedValue = "...";

		private readonly Server _server;

		public SpeedGuideTestServerListItem(Server server)
		{
			#region validation
			
			if (server == null)
			{
				throw new ArgumentNullException("server");
			}
			
			#endregion
			
			_server = server;
			
			PingDisplayValue = UndefinedValue;
			DownloadDisplayValue = UndefinedValue;
			UploadDisplayValue = UndefinedValue;
			ScoreDisplayValue = UndefinedValue;
			
			IsDownloadTestCompleted = false;
			ScoreValue = default(int);
		}
		
		public Server Server 
		{ 
			get { return _server; }
		}
		
		public SpeedGuideTestResult TestResult { get; set; }
		
		#region ping
		
		/// <summary>
		/// Stays null unless set; the ping sort reads it only for rows whose TestResult is Success.
		/// </summary>
		public long? PingValue { get; set; }
		
		public string PingDisplayValue { get; set; }
		
		#endregion // ping
		
		#region download
		
		/// <summary>
		/// Null unless set; there are separate progress values for the download and upload phases.
		/// </summary>
		public double? DownloadProgress { get; set; }
		
		public long? DownloadSpeedValue { get; set; }
		
		public string DownloadDisplayValue { get; set; }
		
		public bool IsDownloadTestCompleted { get; set; }
		
		#endregion // download
		
		#region upload
		
		public double? UploadProgress { get; set; }
		
		public long? UploadSpeedValue { get; set; }
		
		public string UploadDisplayValue { get; set; }

		public bool IsUploadTestCompleted { get; set; }
		
		#endregion // upload
		
		public int ScoreValue { get; set; }
		
		public string ScoreDisplayValue { get; set; }
	}
}
