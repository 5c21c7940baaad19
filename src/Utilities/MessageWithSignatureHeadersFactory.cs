/*
 * Builds HTML release messages that carry the stored object as an attachment and add signature
 * headers. The one-argument CreateMessage fills the recipients, subject and body from the object's
 * stored fields and hands them to the four-argument overload. That overload resolves and
 * deduplicates the recipients, attaches the bytes under a localized name chosen by object type,
 * and wraps the message with server id, signature and time headers generated for the notification
 * sender address. BackupObjectMailer uses the result both for releases to the original recipients
 * and for custom addresses.
 */
using System.Linq;
using System.Net;
using Enterprise.Common.Mailing;
using Enterprise.Common;
using Enterprise.Common.Collections;
using BusinessRules.Scanning;
using QuarantineBackup.Adapters.LegacyInterop;
using Enterprise.Common.Localizing;
using Common.Emailing;
using Resources.Strings;
using BackupServices.ClientFacade.QuarantineBackupMetadata;

namespace BackupServices.Utilities
{
	public sealed class MessageWithSignatureHeadersFactory
	{
		readonly SignatureHeadersGenerator _signatureHeadersGenerator;
		readonly INotificationsSenderAddressProvider _notificationsSenderAddressProvider;
		readonly IRecipientNameResolverFactory _recipientNameResolverFactory;
        readonly IResourceProvider _resourceProvider;

		public MessageWithSignatureHeadersFactory(SignatureHeadersGenerator signatureHeadersGenerator, INotificationsSenderAddressProvider notificationsSenderAddressProvider, IRecipientNameResolverFactory recipientNameResolverFactory, IResourceProvider resourceProvider)
		{
			_signatureHeadersGenerator = signatureHeadersGenerator;
			_notificationsSenderAddressProvider = notificationsSenderAddressProvider;
			_recipientNameResolverFactory = recipientNameResolverFactory;
	       _resourceProvider = resourceProvider;
		}



        /// <summary>
        /// Releases to the original recipients: the stored To addresses and subject, with a
        /// localized body naming the original sender, HTML-encoded. Cc addresses are not used.
        /// </summary>
        public IEmailMessageWithHeaders CreateMessage(IQuarantinedObject backupObject)
        {           
			return CreateMessage(backupObject, backupObject.GetStringOrEmpty("ToAddresses"), backupObject.GetStringOrEmpty("Subject"), _resourceProvider.GetString_Backup_DeliverToRecipientsBody(WebUtility.HtmlEncode(backupObject.GetStringOrEmpty("FromAddress"))));
        }

		public IEmailMessageWithHeaders CreateMessage(IQuarantinedObject backupObject, string recipientAddresses, string subject, string body)
		{
			var emailMessage = new EmailMessage { Subject = subject };
			// A fresh resolver is created for each message.
			var recipientNameResolver = _recipientNameResolverFactory.Create();
			// Every parsed address is passed through the resolver before Distinct runs, so two
			// inputs that resolve to the same recipient appear only once.
			var allRecipientAddresses = recipientAddresses.GetEmails().Select(recipientNameResolver.ResolveRecipient).Distinct().ToArray();
			emailMessage.ToRecipients.AddRange(allRecipientAddresses);
            emailMessage.Body = body;
            // The body is sent as HTML, which is why the one-argument overload HTML-encodes the
            // sender it inserts.
            emailMessage.BodyType=EmailMessageBodyType.Html;
			// The object name is read before the type is switched on, so a Draft or Body object
			// without an ObjectName still fails at this point.
			var attachmentName = ChooseAttachmentNameForMessagePart(backupObject.GetBackupObjectName(), backupObject.GetBackupObjectType());
			var attachment = new EmailAttachment(attachmentName, backupObject.GetBytes());
			emailMessage.Attachments.Add(attachment);
			// The signature covers the resolved and deduplicated list actually placed in To, not
			// the raw input string.
			return AddSignatureHeaders(emailMessage, allRecipientAddresses.JoinEmails());
		}
 
	    IEmailMessageWithHeaders AddSignatureHeaders(IEmailMessage email, string to)
		{
			// The sender here is the notification sender address from the provider, not the
			// object's stored FromAddress.
			var headers = _signatureHeadersGenerator.GenerateHeaders(_notificationsSenderAddressProvider.GetSenderAddress(), to, email.Subject);
            // The message id comes from the generated headers, so it matches the one the signature
            // was built with.
            var result = new EmailMessageWithHeaders(email){ MessageId = headers.MessageId.Value};
             result.Headers.Add(headers.ServerId);
             result.Headers.Add(headers.Signature);
             result.Headers.Add(headers.Time);
			return result;
		}

		 /// <summary>
		 /// Draft and Body objects get fixed format names. Only Attachment objects put the object
		 /// name into the attachment name. Any other MetadataType throws InvalidEnumValueException.
		 /// </summary>
		 string ChooseAttachmentNameForMessagePart(string objectName, MetadataType objectType)
        {
            switch (objectType)
            {
					case MetadataType.Draft:
					{                		
						return _resourceProvider.GetString_Backup_DeliverToRecipientsAttachmentNameWithWholeEmailFormat();						
					}
					case MetadataType.Body:
					{
						return _resourceProvider.GetString_Backup_DeliverToRecipientsAttachmentNameWithMessageBodyFormat();
					}
					case MetadataType.Attachment:
					{
						return _resourceProvider.GetString_Backup_DeliverToRecipientsAttachmentNameWithMessageAttachmentFormat(objectName);
					}							                
                default:
                    throw new InvalidEnumValueException(objectType);
            }
        }


	}
}
