/*
 * Throttles deletions to about a given count per one-second window, sleeping for the rest of the
 * window once the count goes past the limit. WaitUntilDeletionIsAllowed is called before each
 * deletion.
 */
using System;
using Enterprise.Common;

namespace BackupServices
{
	public sealed class DeletionLimiter
	{
		private readonly uint _maxDeletionPerSecond;
		
		private readonly ICurrentTimeProvider _currentTimeProvider;
		private readonly ISleeper _sleeper;
		
		private DateTime _periodStart;
		
		private uint _deletesCountForPeriod;
		
		public DeletionLimiter(uint maxDeletionPerSecond, ICurrentTimeProvider currentTimeProvider, ISleeper sleeper)
		{
			_maxDeletionPerSecond = maxDeletionPerSecond;
			
			_currentTimeProvider = currentTimeProvider;
			_sleeper = sleeper;
			
			InitializePeriod();
		}
		
		public void WaitUntilDeletionIsAllowed()
		{
			var elapsed = _currentTimeProvider.GetCurrentUtcTime() - _periodStart;
			// With a limit of 2 on a new limiter, the third call within the first second sleeps. A
			// call that arrives after more than a second starts a new window at zero and does not
			// count itself.
			if (elapsed.TotalSeconds > 1.0)
				InitializePeriod();
			else
				_deletesCountForPeriod += 1;
			
			if (_deletesCountForPeriod > _maxDeletionPerSecond)
				_sleeper.Sleep(TimeSpan.FromSeconds(1.0) - elapsed);
		}
		
		private void InitializePeriod()
		{
			_periodStart = _currentTimeProvider.GetCurrentUtcTime();
			_deletesCountForPeriod = 0;
		}
	}
}
