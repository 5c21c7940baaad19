/*
 * Raised when a non-draft object without a sender address is released to its recipients. The
 * message includes the object's MessageId and name.
 */
using System;
using QuarantineBackup.Adapters.LegacyInterop;

namespace BackupServices.Utilities
{
	public sealed class ReleaseAsIsFromDraftsException : Exception
	{
		public ReleaseAsIsFromDraftsException(IQuarantinedObject backupObject) : base("Unable to release backup object with MessageId " + backupObject.GetStringOrEmpty("MessageId") + "  and object name " + backupObject.GetBackupObjectName() + "from Drafts frolder.")
		{
		}
	}
}
