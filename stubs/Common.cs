// Stand-in for the mail server's sending interfaces (Common.Emailing), which can't be had here:
// messages are written as .eml files to a pickup folder and replayed drafts to the replay
// directory; the sender address is configured and recipient names are the addresses trimmed,
// since the directory service isn't here.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Mail;
using System.Text;
using BusinessRules.Scanning;
using Enterprise.Common.Mailing;

namespace Common.Emailing
{
	public interface IKseEmailSender
	{
		void SendEmail(IEmailMessage message);
	}

	/// <summary>
	/// Delivers each message from the given address as one .eml file in a pickup folder.
	/// </summary>
	public sealed class PickupDirectoryEmailSender : IKseEmailSender
	{
		readonly string _fromAddress;
		readonly string _pickupDirectory;

		public PickupDirectoryEmailSender(string fromAddress, string pickupDirectory)
		{
			_fromAddress = fromAddress;
			_pickupDirectory = Path.GetFullPath(pickupDirectory);
			Directory.CreateDirectory(_pickupDirectory);
		}

		public void SendEmail(IEmailMessage message)
		{
			using (var mailMessage = new MailMessage { From = new MailAddress(_fromAddress), Subject = message.Subject, Body = message.Body, IsBodyHtml = message.BodyType == EmailMessageBodyType.Html })
			using (var client = new SmtpClient { DeliveryMethod = SmtpDeliveryMethod.SpecifiedPickupDirectory, PickupDirectoryLocation = _pickupDirectory })
			{
				message.ToRecipients.ForEach(mailMessage.To.Add);
				message.ReplayToRecipients.ForEach(mailMessage.ReplyToList.Add);
				foreach (var attachment in message.Attachments)
					mailMessage.Attachments.Add(new Attachment(new MemoryStream(attachment.Content), attachment.Name));
				if (message is IEmailMessageWithHeaders messageWithHeaders)
				{
					mailMessage.Headers.Add("Message-ID", messageWithHeaders.MessageId);
					messageWithHeaders.Headers.ForEach(header => mailMessage.Headers.Add(header.Name, header.Value));
				}
				client.Send(mailMessage);
			}
		}
	}

	public static class EmailHelper
	{
		public static IEnumerable<string> SplitRecipients(string addresses)
		{
			return addresses.GetEmails();
		}
	}

	/// <summary>
	/// Hands a message as it is to the mail server's replay directory: one file with X-Sender, an
	/// X-Receiver line a recipient and the extra headers before the message.
	/// </summary>
	public sealed class ReplayDirectoryBasedEmailSender
	{
		readonly string _replayDirectory;

		public ReplayDirectoryBasedEmailSender(string replayDirectory)
		{
			_replayDirectory = replayDirectory;
		}

		public void Send(Stream message, string from, string[] recipients, IEnumerable<EmailHeader> headers)
		{
			if (string.IsNullOrEmpty(_replayDirectory))
				throw new ReplyDirectoryNotConfiguredException();
			using (var file = File.Create(Path.Combine(_replayDirectory, Guid.NewGuid().ToString("N") + ".eml")))
			{
				var lines = new[] { "X-Sender: " + from }.Concat(recipients.Select(recipient => "X-Receiver: " + recipient)).Concat(headers.Select(header => header.Name + ": " + header.Value));
				var head = Encoding.UTF8.GetBytes(string.Concat(lines.Select(line => line + "\r\n")));
				file.Write(head, 0, head.Length);
				message.CopyTo(file);
			}
		}
	}

	public interface INotificationsSenderAddressProvider
	{
		string GetSenderAddress();
	}

	public sealed class ConfiguredNotificationsSenderAddressProvider : INotificationsSenderAddressProvider
	{
		readonly string _senderAddress;

		public ConfiguredNotificationsSenderAddressProvider(string senderAddress) { _senderAddress = senderAddress; }

		public string GetSenderAddress() => _senderAddress;
	}

	public interface IRecipientNameResolver
	{
		string ResolveRecipient(string recipient);
	}

	public interface IRecipientNameResolverFactory
	{
		IRecipientNameResolver Create();
	}

	/// <summary>
	/// Resolves a recipient to its address trimmed.
	/// </summary>
	public sealed class AddressRecipientNameResolverFactory : IRecipientNameResolverFactory, IRecipientNameResolver
	{
		public IRecipientNameResolver Create() => this;

		public string ResolveRecipient(string recipient) => recipient.Trim();
	}
}
