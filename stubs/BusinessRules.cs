// Stand-in for the product's scanning rules (BusinessRules.Scanning), which can't be had here: the
// signature headers of a released message, signed with HMAC-SHA256 under the server's key.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Security.Cryptography;
using System.Text;
using Enterprise.Common.Mailing;

namespace BusinessRules.Scanning
{
	public sealed class ReplyDirectoryNotConfiguredException : Exception
	{
		public ReplyDirectoryNotConfiguredException() : base("The replay directory is not configured.") { }
	}

	public sealed class SignatureHeaders
	{
		public EmailHeader MessageId { get; set; }
		public EmailHeader ServerId { get; set; }
		public EmailHeader Signature { get; set; }
		public EmailHeader Time { get; set; }

		public IEnumerable<EmailHeader> GetAllHeaders() => new[] { MessageId, ServerId, Signature, Time };
	}

	/// <summary>
	/// Signs sender, recipients, subject and time under the server's key.
	/// </summary>
	public sealed class SignatureHeadersGenerator
	{
		readonly string _serverId;
		readonly byte[] _key;

		public SignatureHeadersGenerator(string serverId, byte[] key)
		{
			_serverId = serverId;
			_key = key;
		}

		public SignatureHeaders GenerateHeaders(string from, string to, string subject)
		{
			var time = DateTime.UtcNow.ToString("o", CultureInfo.InvariantCulture);
			var signature = HMACSHA256.HashData(_key, Encoding.UTF8.GetBytes(string.Join("\n", from, to, subject, time)));
			return new SignatureHeaders
			{
				MessageId = new EmailHeader("Message-ID", "<" + Guid.NewGuid().ToString("N") + "@" + _serverId + ">"),
				ServerId = new EmailHeader("X-Signature-Server-Id", _serverId),
				Signature = new EmailHeader("X-Signature", Convert.ToBase64String(signature)),
				Time = new EmailHeader("X-Signature-Time", time)
			};
		}
	}
}
