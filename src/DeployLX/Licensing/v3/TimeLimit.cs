namespace DeployLX.Licensing.v3
{
	using System;
	using System.IO;
	using System.Xml;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.Threading;
	using System.Net.Sockets;
	using System.ComponentModel.Design;
	using System.Text;
	using System.Windows.Forms;

    /// <summary>
    /// Limits the use of your application either for a period of time or until an expiration date.
    /// </summary>
	[Serializable]
    internal partial class TimeLimit : ExtendableLimit
    {
		private DateTime _started;
		/// <summary>
		/// Difference between the context's reference time and the local UTC clock, added to UtcNow
		/// in GetMinimumTickTime. Zero means no adjustment.
		/// </summary>
		internal TimeSpan _offset;
		/// <summary>
		/// The monitor owns a running thread, so it is not serialized and is obtained again through
		/// GetMonitor.
		/// </summary>
		[NonSerialized]
		private TimeLimitMonitor _limiter;
        private string _timeKey;
		/// <summary>
		/// Dispose runs a final time check only once this differs from MinValue.
		/// </summary>
		private DateTime _lastChecked;
		private int _tryCount = 0;

		/// <summary>
        /// Constructor initializes default values
        /// </summary>
		public TimeLimit()
		{
			_started = DateTime.MinValue;
			_offset = TimeSpan.Zero;
			
			_timeLimitType = LimitType.Period;

			_lastChecked = DateTime.MinValue;
		}

		// Implements Limit.Dispose
		protected override void Dispose(bool disposing) 
		{
			// base.Dispose sits in finally so base cleanup still runs if the final time check
			// throws.
			try
			{
				if (disposing)
				{
					if (this.License != null && _lastChecked != DateTime.MinValue)
						this.CheckTimeLimit();

					if (_limiter != null)
					{
						// Stopping is cooperative: the monitor thread leaves only at its next loop
						// test, after its current sleep.
						_limiter.RequestStop();
						_limiter = null;
					}
				}
			}
			finally
			{
				base.Dispose(disposing);
			}
		}

        /// <summary>
        /// Gets a description of the limit
        /// </summary>
        public override string Description
		{
			get
			{
				return LocalizedText.Format(StringDecoder.Decode("ᒶᓈᒽᓒᓖᓎᒵᓒᓖᓒᓝᒭᓎᓜᓌᓛᓒᓙᓝᓒᓘᓗ"), new object[0]);
			}
		}

        /// <summary>
        /// Gets the name of the limit
        /// </summary>
        public override string Name
		{
			get
			{
				return StringDecoder.Decode("ᒽᓒᓖᓎ");
			}
		}

        /// <summary>
        /// Gets the type of the time limit
        /// </summary>
		public LimitType GetLimitType()
		{
			return (this._timeLimitType);
		}

		/// <summary>
        /// Gets the number of seconds that the application is allowed to run
        /// </summary>
		public int GetSeconds()
		{
			return ((ExtendableLimit2)this).ExtendableValue;
		}

		/// <summary>
        /// Sets the number of seconds that the application is allowed to run
        /// </summary>
		public void SetSeconds(int value)
		{
			this.CheckReadOnly();

			// Zero is accepted; only negative values are rejected.
			if (value < 0)
				throw new ArgumentOutOfRangeException (StringDecoder.Decode("ᒽᓒᓖᓎ"), value, LocalizedText.Format(StringDecoder.Decode("ᒮᓈᒹᓛᓘᓙᓎᓛᓝᓢᒪᓝᒵᓎᓊᓜᓝ"), new object[] { StringDecoder.Decode("ᒽᓒᓖᓎ"), 0 }));
			
			// NotifyModified fires only on a real change, so storing the same value again raises
			// nothing.
			if (((ExtendableLimit2)this).ExtendableValue != value)
			{
				((ExtendableLimit2)this).ExtendableValue = value;
				this.FireChanged (StringDecoder.Decode("ᒽᓒᓖᓎ"));
			}
		}

		/// <summary>
		/// Gets the number of days the application is allowed to run
		/// </summary>
		public int GetDays()
		{
			// Whole days only: 90000 seconds gives 1.
			double days = Math.Floor (this.GetSeconds() / 86400.0);
			return (int)days;
		}

		/// <summary>
		/// Sets the number of days the application is allowed to run
		/// </summary>
		public void SetDays(int value)
		{
			// The product fits an int only up to 24855 days.
			this.SetSeconds(value * 86400);
		}

		/// <summary>
        /// Sets the date upon which your trial will expire (also sets it to be of LimitType.Expires)
        /// </summary>
		public void SetExpirationDate(DateTime value)
		{
			this._timeLimitType = LimitType.Expires;
			this.SetSeconds((int)(value.ToUniversalTime() - AbsoluteBase).TotalHours);
		}

		/// <summary>
		/// Returns a TimeLimitMonitor object that is used to determine how much usage time has elapsed for the current application instance.
		/// </summary>
		/// <returns></returns>
		public TimeLimitMonitor GetMonitor()
		{
			// The monitor is cached in License.Extended under the type key, so every TimeLimit of
			// this type on one license shares one monitor thread. A reused monitor is pointed at
			// this instance through SetOwner.
			if (_limiter == null)
			{
				_limiter = this.License.Extended[(object)(base.GetTypeKey() + StringDecoder.Decode("ᒗᒶᓘᓗᓒᓝᓘᓛ"))] as TimeLimitMonitor;

				if (_limiter == null)
				{
					_limiter = new TimeLimitMonitor(this);
					this.License.Extended[(object)(base.GetTypeKey() + StringDecoder.Decode("ᒗᒶᓘᓗᓒᓝᓘᓛ"))] = _limiter;
				}
				else
				{
					_limiter.SetOwner(this);
				}
			}

			return _limiter;
		}

		/// <summary>
		/// Reads a V3 limit from Xml
		/// </summary>
		/// <param name="reader">An XmlReader object</param>
		/// <returns>True if the settings are loaded properly from Xml</returns>
		protected override bool ReadFromXml(XmlReader reader)
		{
			if (!base.ReadFromXml(reader))
				return false;

			// Without the type attribute the element is rejected.
			string key = reader.GetAttribute(StringDecoder.Decode("ᓝᓒᓖᓎᒵᓒᓖᓒᓝᒽᓢᓙᓎ"));

			if (key == null)
				return false;

			_timeLimitType = (LimitType)ValueConverter.ParseInt32(key);

			// A self-closing element has no children; consuming it leaves the reader after this
			// limit.
			if (reader.IsEmptyElement)
			{
				reader.Read();
				return true;
			}

			reader.Read();

			// Server entries are appended to Servers without clearing it first. Any node that is
			// not a start element ends the loop and is consumed as this element's end.
			while (!reader.EOF)
			{
				if (reader.IsStartElement())
				{
					string name = reader.Name;

					if (name == StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛ"))
					{
						key = reader.GetAttribute(StringDecoder.Decode("ᓊᓍᓍᓛᓎᓜᓜ"));

						if (key == null)
							return false;

						this.Servers.Add (ValueConverter.HtmlDecodeText(key));
						reader.Read();
					}
					else if (name == StringDecoder.Decode("ᒵᓒᓖᓒᓝ"))
					{
						if (!ReadExtendedSettings (reader))
							return false;
					}
					else
					{
						reader.Skip();
					}
				}
				else
				{
					reader.Read();
					break;
				}
			}
			
			return true;
		}

		/// <summary>
		/// Writes the TimeLimit to XMl format
		/// </summary>
		/// <param name="writer">An XmlWriter object</param>
        /// <param name="signing">A license signing handler</param>
		/// <returns>True if scenario is written successfully</returns>
		protected override bool WriteToXml(XmlWriter writer, LicenseSigner signing)
		{
			if (!base.WriteToXml(writer, signing))
				return false;
			
			writer.WriteAttributeString (StringDecoder.Decode("ᓝᓒᓖᓎᒵᓒᓖᓒᓝᒽᓢᓙᓎ"), ((int)_timeLimitType).ToString());
			
			foreach (string server in this.Servers)
			{
				writer.WriteStartElement (StringDecoder.Decode("ᒼᓎᓛᓟᓎᓛ"));
				writer.WriteAttributeString (StringDecoder.Decode("ᓊᓍᓍᓛᓎᓜᓜ"), ValueConverter.HtmlEncodeText(server));
				writer.WriteEndElement();
			}

			return true;
		}

		/// <summary>
		/// Validates the current TimeLimit settings within the context specified.
		/// </summary>
		/// <param name="context">A context object that defines the limit's validation context.</param>
		/// <returns>The result of the validation.</returns>
		public override ValidationResult Validate (LicenseContext context)
		{
			// CheckFile and StoreState read this flag. When the source check is on or a
			// TimeServerLimit is present, the persisted timestamp is neither read nor written.
			this.License.Extended [string.Concat(this.GetStateKey(), StringDecoder.Decode("ᒗᒭᒬᒬ"))] = context.GetOptions().GetStrict() || License.Limits.FindLimitByType (typeof(TimeServerLimit), true) != null;

			// MinValue means the context gives no reference time, and the previous offset is kept.
			if (context.GetRequest().GetExpiryDate() != DateTime.MinValue)
				this._offset = context.GetRequest().GetExpiryDate() - DateTime.UtcNow;

			// One extension attempt is allowed, and the limit must then pass a second validation.
			if (!InternalValidate (context, false))
			{
				if (!this.AttemptExtension (context))
					return context.ReportError (StringDecoder.Decode("ᒮᓈᒽᓒᓖᓎᒮᓡᓙᓒᓛᓎᓍ"), this, new object[0]);

				if (!InternalValidate (context, false))
					return context.ReportError (StringDecoder.Decode("ᒮᓈᒽᓒᓖᓎᒮᓡᓙᓒᓛᓎᓍ"), this, new object[0]);
			}

			return base.Validate (context);
		}

        /// <summary>
        /// Confirms that the limit is in a valid state when the limits are first accessed.
        /// </summary>
        /// <param name="context">A context object that defines the limit's validation context.</param>
        /// <returns>The result of the check.</returns>
		public override ValidationResult Granted (LicenseContext context)
		{
			if (!InternalValidate (context, true))
				return 0;

			return base.Granted(context);
		}

		protected internal override int GetCurrentValue()
		{
			return this.CheckTimeLimit();
		}

		private object GetMinimumTickTime()
		{
			DateTime ticks = DateTime.UtcNow;

			if (_offset != TimeSpan.Zero)
				ticks += _offset;
			
			DateTime min = DateTime.MinValue, min2 = DateTime.MinValue;

			// _tryCount gates the marker-file scan and is advanced only inside this block.
			if (_tryCount % 5 == 0)
			{
				_tryCount++;

				string path;

				try
				{
					string[] logicals = System.Environment.GetLogicalDrives();
				
					foreach (string logical in logicals)
					{
						if (NativeMethods.GetDriveType(logical) == NativeMethods.DriveType.Fixed)
						{
							path = Path.Combine(logical, string.Concat(StringDecoder.Decode("ᓙᓊᓐᓎ"), StringDecoder.Decode("ᓏᓒᓕᓎ"), StringDecoder.Decode("ᒗ"), StringDecoder.Decode("ᓜᓢᓜ")));
						
							// Opening for write is a probe. A marker that opens is ignored, and
							// one that refuses gives its last-write time. The latest such time
							// across fixed drives is kept in min.
							if (File.Exists (path))
							{
								try
								{
									using (FileStream stream = File.OpenWrite (path))
									{
									
									}
								}
								catch
								{
									DateTime dt = File.GetLastWriteTimeUtc (path);

									if (dt > min)
										min = dt;
								}
							}
						}
					}
				}
				catch
				{
					
				}

				try
				{

					StringBuilder sb = new StringBuilder(256);

					int result = NativeMethods.SHGetFolderPath (IntPtr.Zero, 40, IntPtr.Zero, 0, sb);

					// Zero is S_OK; on any other result no per-user marker path is built.
					if (result == 0)
					{
						sb.Append('\\');
						sb.Append(StringDecoder.Decode("ᒷᒽ"));   
						sb.Append(StringDecoder.Decode("ᓞᓜᓎᓛ"));   
						sb.Append(StringDecoder.Decode("ᒗ"));
						sb.Append(StringDecoder.Decode("ᓍᓊᓝ"));

						path = sb.ToString();
					
						try
						{
							using (FileStream stream = File.OpenWrite (path))
							{
						
							}
						}
						catch
						{
							min2 = File.GetLastWriteTimeUtc (path);
						}
					}
				}
				catch
				{
				}
				
				// min ends as the later of the drive markers and the per-user marker. Both stay
				// MinValue when no marker refused to open.
				if (min < min2)
					min = min2;

				if (ticks < min)
				{
					TimeSpan diff = min - ticks;

					// Only a gap of more than two hours is reported. Example: a marker written at
					// 12:00 against a clock reading 09:30 is 2.5 hours behind and is reported.
					if (diff.TotalHours > 2)
					{
						LicenseContext.ReportStaticError (StringDecoder.Decode("ᒮᓈᒲᓗᓟᓊᓕᓒᓍᒬᓕᓘᓌᓔ"), this, new SecureLicenseException (StringDecoder.Decode("ᒬᓕᓘᓌᓔᒉᓑᓊᓜᒉᓋᓎᓎᓗᒉᓖᓘᓍᓒᓏᓒᓎᓍᒗ")), ErrorSeverity.High, true, new object[0]);
						this.License.CancelExitCode(null);
					}
				}
			}

			// The returned time includes _offset whether or not the scan ran.
			return ticks;
		}

		private bool CheckFile()
		{
			object exists = this.License.Extended [string.Concat(this.GetStateKey(), StringDecoder.Decode("ᒗᒭᒬᒬ"))];

			// Skipped when the flag set in Validate is true.
			if (exists != null && (bool)exists)
				return true;

			object time = this.GetPersistentValue (string.Concat(StringDecoder.Decode("ᒵᓊᓜᓝᒻᓞᓗ"), License.LicenseId), null, 3);

			if (time != null)
			{
				DateTime dt = DateTime.FromFileTimeUtc ((long)time);

				// Only a stored time more than two hours ahead of the current UTC clock fails; a
				// missing value passes.
				if ((dt - DateTime.UtcNow).TotalHours > 2)
					return false;
			}

			return true;
		}

		private void StoreState()
		{
			object exists = this.License.Extended [string.Concat(this.GetStateKey(), StringDecoder.Decode("ᒗᒭᒬᒬ"))];

			if (exists != null && (bool)exists)
				return;

			// Stored as a UTC file time, matching the FromFileTimeUtc read in CheckFile.
			this.SetPersistentValue (string.Concat(StringDecoder.Decode("ᒵᓊᓜᓝᒻᓞᓗ"), License.LicenseId), DateTime.UtcNow.ToFileTimeUtc(), 3);
		}

		/// <summary>
		/// Returns the <see cref="PeekResult"/> state of a particular limit
		/// </summary>
		/// <param name="context">The validation context</param>
		/// <returns>An enumeration value indicating the state of the limit.</returns>
		public override PeekResult Peek (LicenseContext context)
		{
			if (InternalValidate (context, false))
            {
				return PeekResult.Ok;
			}
			else if (!this.CanExtend)
			{
				return PeekResult.Expired;
			}
			else
			{
				return PeekResult.NeedsExtension;
			}
		}

		public static readonly DateTime AbsoluteBase = ValueConverter.ParseUtcTimestamp(StringDecoder.Decode("ᒛᒙᒙᒟᒖᒙᒚᒖᒙᒚᒽᒙᒙᒣᒙᒙᒣᒙᒙ"));
	}

    internal sealed class TimeLimitMonitor
	{
		private Thread _checker;
		private bool _ended;
        private EventHandler _expired;
		private TimeLimit _limit;

        public void AddExpiredHandler(EventHandler value)
		{
			lock (this)
			{
				this._expired += value;
			}
		}

        public void RemoveExpiredHandler(EventHandler value)
		{
			lock (this)
			{
				this._expired -= value;
			}
		}

        private void OnExpired (EventArgs e)
		{
			if (_expired != null)
				_expired (this, e);
		}

		internal TimeLimitMonitor (TimeLimit limit)
		{
			_limit = limit;

			_checker = new Thread (Checker);
			// A background thread, so the checker never keeps the process alive.
			_checker.IsBackground = true;
			_checker.Start();

			// Both shutdown events record elapsed time unless the limit has been extended.
			AppDomain.CurrentDomain.DomainUnload +=new EventHandler(this.AppDomain_ProcessExit);
			AppDomain.CurrentDomain.ProcessExit +=new EventHandler(this.CurrentDomain_ProcessExit);
		}

		private void CurrentDomain_ProcessExit(object sender, EventArgs e)
		{
			if (!_limit.IsExtended())
				_limit.CheckTimeLimit();
		}

		private void AppDomain_ProcessExit(object sender, EventArgs e)
		{
			if (!_limit.IsExtended())
				_limit.CheckTimeLimit();
		}

		/// <summary>
		/// Gets the <see cref="TimeLimit"/> instance that is being monitored.
		/// </summary>
		public TimeLimit GetLimit()
		{
			return this._limit;
		}

		/// <summary>
		/// Gets the time remaining
		/// </summary>
		public TimeSpan GetRemainingTime()
		{
			return TimeSpan.FromSeconds (_limit.GetRemaining());
		}

		/// <summary>
		/// Gets the time used so far.
		/// </summary>
		public TimeSpan GetElapsedTime()
		{
			return TimeSpan.FromSeconds (_limit.CheckTimeLimit());
		}

		private void Checker()
		{
			while (!_ended)
			{				
				// If another thread holds the limit for a full minute, Expired is raised and the
				// loop tries again at once without sleeping.
				if (!Monitor.TryEnter(_limit, 60 * 1000))
				{
					this.OnExpired (EventArgs.Empty);
				}
				else
				{
					try
					{
						_limit.CheckTimeLimit();

						// Expired is raised once nothing remains, and then the thread ends.
						if (_limit.GetRemaining() == 0)
						{
							this.OnExpired (EventArgs.Empty);
							break;
						}
					}
					finally
					{
						Monitor.Exit (_limit);
					}

					// Allowances under 600 seconds are polled every second, and longer ones every
					// minute.
					if (_limit.GetSeconds() < 600)
					{
						Thread.Sleep (1000);
					}
					else
					{
						Thread.Sleep (60000);
					}
				}
			}
		}

		internal void RequestStop()
		{
			// The stop flag is set only when SecurityChecks.IsCalledFromCallingAssembly returns
			// true.
			if (SecurityChecks.IsCalledFromCallingAssembly())
				_ended = true;
		}

		internal void SetOwner(TimeLimit limit)
		{
			_limit = limit;
		}
	}
}
