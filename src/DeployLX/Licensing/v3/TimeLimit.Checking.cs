using System;

namespace DeployLX.Licensing.v3
{
	/// <summary>
	/// The part of TimeLimit that measures the time: when the period started, how much of it has
	/// passed, and whether the limit still holds.
	/// </summary>
	internal partial class TimeLimit
	{
		/// <summary>
		/// A period counted from the first use, or a fixed end date.
		/// </summary>
		private LimitType _timeLimitType;

		/// <summary>
		/// True while the limit holds: the clock was not set back (CheckFile) and the end has not
		/// been reached. A period starts at the first grant; before that it holds. A grant also
		/// stores the time, so a clock set back later is found, and starts the monitor.
		/// </summary>
		internal bool InternalValidate(LicenseContext context, bool granted)
		{
			if(!CheckFile()) return false;
			DateTime now = (DateTime)GetMinimumTickTime();
			if(_timeLimitType == LimitType.Period && GetStarted() == DateTime.MinValue)
			{
				if(!granted) return true;
				_started = now;
				SetPersistentValue(string.Concat("Started", _timeKey), now.ToFileTimeUtc(), 3);
			}
			if(now >= GetEnd()) return false;
			if(granted)
			{
				StoreState();
				GetMonitor();
			}
			return true;
		}

		/// <summary>
		/// The seconds that have passed since the period started (zero for an end date);
		/// records the time of this check.
		/// </summary>
		internal int CheckTimeLimit()
		{
			lock(this)
			{
				DateTime now = (DateTime)GetMinimumTickTime();
				_lastChecked = now;
				DateTime started = GetStarted();
				if(started == DateTime.MinValue) return 0;
				return (int)Math.Max(0, Math.Min(int.MaxValue, (now - started).TotalSeconds));
			}
		}

		/// <summary>
		/// The seconds left until the end; zero once it is reached.
		/// </summary>
		internal int GetRemaining()
		{
			DateTime now = (DateTime)GetMinimumTickTime();
			return (int)Math.Max(0, Math.Min(int.MaxValue, (GetEnd() - now).TotalSeconds));
		}

		/// <summary>
		/// When the limit ends: the start plus the allowed seconds for a period, or the end date
		/// (hours after AbsoluteBase, see SetExpirationDate).
		/// </summary>
		private DateTime GetEnd()
		{
			if(_timeLimitType == LimitType.Expires)
				return AbsoluteBase.AddHours(GetSeconds());
			DateTime started = GetStarted();
			if(started == DateTime.MinValue) return DateTime.MaxValue;
			return started.AddSeconds(GetSeconds());
		}

		/// <summary>
		/// When the period started: kept in the field once known, else read from the persistent
		/// values; MinValue when it has not started (always, for an end date).
		/// </summary>
		private DateTime GetStarted()
		{
			if(_started != DateTime.MinValue) return _started;
			if(_timeKey == null) _timeKey = this.Id;
			object stored = GetPersistentValue(string.Concat("Started", _timeKey), null, 3);
			if(stored != null) _started = DateTime.FromFileTimeUtc((long)stored);
			return _started;
		}
	}
}
