/*
 * Builds the virus analysis email from settings with a single attachment: the object's bytes
 * encrypted by KseDataEncrypter. The encrypter is tagged with a status mapped from the Verdict
 * field, a description taken from ObjectName, and the engine database creation time, which is
 * replaced by a fixed fallback date when it is missing.
 */
using System;
using Enterprise.Common.Mailing;
using QuarantineBackup.Adapters.AdaptersImplementation;
using QuarantineBackup.Adapters.LegacyInterop;
using System.Collections.Generic;

namespace BackupServices.Utilities
{
	public sealed class ClimeNotVirusMessageFactory
	{
		readonly SendForAnalysisSettings _sendForAnalysisSettings;
		/// <summary>
		/// Maps verdict strings to encryptor statuses using the default case-sensitive comparer. A
		/// verdict not listed here gives status 0.
		/// </summary>
		static readonly Dictionary<string, DataEncryptorStatus> ScanResultToDataEncryptorStatusMap = new Dictionary<string, DataEncryptorStatus>
		{
			{"Infected",DataEncryptorStatus.Infected}, 
			{"Disinfected",DataEncryptorStatus.Neutralized},
			{"Suspicious",DataEncryptorStatus.Changed},
			{"Protected",DataEncryptorStatus.Protected},
		};
		/// <summary>
		/// Fallback returned by GetSafeToDate when the object has no creation time.
		/// </summary>
		static readonly DateTime OldestDate = new DateTime(2009, 12, 1);

		public ClimeNotVirusMessageFactory(SendForAnalysisSettings sendForAnalysisSettings)
		{						
			_sendForAnalysisSettings = sendForAnalysisSettings;
		}

		public IEmailMessage CreateMessage(IQuarantinedObject backupObject)
		{
			var emailMessage = new EmailMessage
			{
				Subject = _sendForAnalysisSettings.Subject,
				Body = _sendForAnalysisSettings.Body
			};
			emailMessage.ToRecipients.Add(_sendForAnalysisSettings.EmailAddress);
			emailMessage.Attachments.Add(WrapStoreObjectInEncryptedAttachment(_sendForAnalysisSettings.StoreObjectInAttachmentName, backupObject));
			return emailMessage;
		}

		IEmailAttachment WrapStoreObjectInEncryptedAttachment(string name, IQuarantinedObject backupObject)
		{
			var encrypter = new KseDataEncrypter
			{
				Status = CalculateStatus(backupObject["Verdict"]),
				Description = Convert.ToString(backupObject["ObjectName"])
			};
			// Convert.ToString of a null field returns an empty string, so a missing ObjectName
			// also falls back to the attachment name from settings.
			if(string.IsNullOrEmpty(encrypter.Description))
			{
				encrypter.Description = _sendForAnalysisSettings.StoreObjectInAttachmentName;
			}
			encrypter.EngineBaseCreationTime = GetSafeToDate(backupObject["EngineDatabaseCreationTime"]);
			return new EmailAttachment(name, encrypter.EncryptBuffer(backupObject.GetBytes()));
		}

		static DateTime GetSafeToDate(object value)
		{
			// Null and DBNull both give OldestDate. Any other value goes through
			// Convert.ToDateTime, which throws if it cannot convert the value.
			if(value==null||value==DBNull.Value)
			{
				return OldestDate;
			}
			return Convert.ToDateTime(value);
		}

		/// <summary>
		/// For example, "Disinfected" finds Neutralized and returns that value cast to int, while
		/// null or an unlisted verdict such as "Clean" returns 0.
		/// </summary>
		static int CalculateStatus(object scanResult)
		{			
			if(scanResult==null)
			{
				return 0;
			}
			DataEncryptorStatus status;
			if(!ScanResultToDataEncryptorStatusMap.TryGetValue(scanResult.ToString(), out status))
			{
				return 0;
			}
			return (int) status;
		}
	}
}
