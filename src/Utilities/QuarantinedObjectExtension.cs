/*
 * Reads named fields from a quarantined object. ObjectName and Type must be present, and Type is
 * parsed into MetadataType by Enum.Parse, which throws for names it does not know. Any other field
 * is converted to a string, and a null or DBNull field becomes an empty string.
 */
using System;
using Enterprise.Common;
using BackupServices.ClientFacade.QuarantineBackupMetadata;
using QuarantineBackup.Adapters.LegacyInterop;

namespace BackupServices.Utilities
{
	public static class QuarantinedObjectExtension
	{
		public static string GetBackupObjectName(this IQuarantinedObject backupObject)
		{
			return backupObject["ObjectName"].GetNotNull("backupObject[ObjectName]").ToString();
		}

		public static MetadataType GetBackupObjectType(this IQuarantinedObject backupObject)
        {
            var type = backupObject["Type"];
            return (MetadataType)Enum.Parse(typeof(MetadataType),type.GetNotNull("backupObject[Type]").ToString());
        }

        public static string GetStringOrEmpty(this IQuarantinedObject quarantinedObject, string fieldName)
        {
            return Convert.ToString(quarantinedObject[fieldName]);
        }
	}
}
