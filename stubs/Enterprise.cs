// Stand-in for the product platform's Enterprise libraries (guards, exceptions, time, logging,
// localizing, scheduling, mail message types, the metadata database, the object store and the
// backup events), which can't be had here. Called members only; the metadata store is in memory.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Threading;
using Enterprise.Backup.MetadataStore;
using Enterprise.Backup.MetadataStore.MetadataFiltering;
using Enterprise.Common.Localizing;
using Enterprise.Common.Scheduling;

namespace Enterprise.Common
{
	public static class Guard
	{
		public static void CheckNotNull(object value, Func<Exception> createException)
		{
			if (value == null)
				throw createException();
		}

		public static void CheckTrue(bool condition, string message)
		{
			if (!condition)
				throw new ContractViolationException(message);
		}

		public static void CheckFalse(bool condition, string message)
		{
			CheckTrue(!condition, message);
		}
	}

	public sealed class ContractViolationException : Exception
	{
		public ContractViolationException(string message) : base(message) { }
	}

	/// <summary>
	/// An error whose message is meant for the user.
	/// </summary>
	public class HumanReadableException : Exception
	{
		public HumanReadableException(string message) : base(message) { }

		public HumanReadableException(string header, string additionalInformation, string details)
			: base(string.Join(Environment.NewLine, new[] { header, additionalInformation, details }.Where(part => !string.IsNullOrEmpty(part)))) { }
	}

	public sealed class InvalidEnumValueException : Exception
	{
		public InvalidEnumValueException(Enum value) : base("Invalid " + value.GetType().Name + " value " + value + ".") { }
	}

	public sealed class NullIsOkAttribute : Attribute { }

	public static class ExceptionHandling
	{
		/// <summary>
		/// Hands a non-critical exception of the action to the handler; a critical one goes through.
		/// </summary>
		public static void CriticalExceptionSafeHandle(Action action, Action<Exception> handleException)
		{
			try
			{
				action();
			}
			catch (Exception exception) when (!exception.IsCriticalException())
			{
				handleException(exception);
			}
		}

		/// <summary>
		/// There is no WCF here: the exception is thrown as it is.
		/// </summary>
		public static void ThrowGettingThroughWcfHumanReadableException(HumanReadableException exception)
		{
			throw exception;
		}
	}

	public static class CommonExtensions
	{
		public static bool IsCriticalException(this Exception exception)
		{
			return exception is OutOfMemoryException || exception is StackOverflowException || exception is AccessViolationException || exception is ThreadAbortException;
		}

		public static bool IsNullOrWhiteSpace(this string value)
		{
			return string.IsNullOrWhiteSpace(value);
		}

		public static object GetNotNull(this object value, string name)
		{
			return value ?? throw new ArgumentNullException(name);
		}
	}

	public interface ICurrentTimeProvider
	{
		DateTime GetCurrentUtcTime();
	}

	public sealed class CurrentTimeProvider : ICurrentTimeProvider
	{
		public DateTime GetCurrentUtcTime() => DateTime.UtcNow;
	}

	public interface ISleeper
	{
		void Sleep(TimeSpan duration);
	}

	public sealed class Sleeper : ISleeper
	{
		public void Sleep(TimeSpan duration) => Thread.Sleep(duration);
	}
}

namespace Enterprise.Common.Collections
{
	public static class EnumerableExtensions
	{
		public static void ForEach<T>(this IEnumerable<T> items, Action<T> action)
		{
			foreach (var item in items)
				action(item);
		}
	}
}

namespace Enterprise.Common.Logging
{
	public interface IComponentLogger
	{
		void WriteException(Exception exception);
	}

	public interface IComponentLogger<TEvent>
	{
		void Write(string message, TEvent eventId);
	}

	/// <summary>
	/// Writes each event and exception as one line.
	/// </summary>
	public sealed class TextWriterLogger<TEvent> : IComponentLogger, IComponentLogger<TEvent>
	{
		readonly TextWriter _writer;

		public TextWriterLogger(TextWriter writer) { _writer = writer; }

		public void WriteException(Exception exception) => _writer.WriteLine("logged " + exception.GetType().Name + ": " + exception.Message);

		public void Write(string message, TEvent eventId) => _writer.WriteLine(eventId + ": " + message);
	}
}

namespace Enterprise.Common.Localizing
{
	public interface IResourceProvider
	{
		string GetString(string name);
	}

	public sealed class ResourceManagerResourceProvider : IResourceProvider
	{
		readonly ResourceManager _resourceManager;

		public ResourceManagerResourceProvider(ResourceManager resourceManager) { _resourceManager = resourceManager; }

		public string GetString(string name) => _resourceManager.GetString(name) ?? throw new MissingManifestResourceException(name);
	}
}

namespace Enterprise.Resources.Strings
{
	public static class EnterpriseStrings
	{
		public static string GetString_Mailer_CannotSendMessage(this IResourceProvider resourceProvider) => resourceProvider.GetString("Mailer_CannotSendMessage");
	}
}

namespace Enterprise.Common.Scheduling
{
	public enum TaskStartReason
	{
		Scheduled
	}
}

namespace Enterprise.Scheduling
{
	public interface ITask
	{
		void Execute(TaskStartReason taskStartReason);
		void TryAbort();
	}
}

namespace Enterprise.Common.Mailing
{
	public enum EmailMessageBodyType
	{
		Text,
		Html
	}

	public interface IEmailAttachment
	{
		string Name { get; }
		byte[] Content { get; }
	}

	public sealed class EmailAttachment : IEmailAttachment
	{
		public EmailAttachment(string name, byte[] content)
		{
			Name = name;
			Content = content;
		}

		public string Name { get; }
		public byte[] Content { get; }
	}

	public interface IEmailMessage
	{
		string Subject { get; }
		string Body { get; }
		EmailMessageBodyType BodyType { get; }
		List<string> ToRecipients { get; }
		List<string> ReplayToRecipients { get; }
		List<IEmailAttachment> Attachments { get; }
	}

	public sealed class EmailMessage : IEmailMessage
	{
		public string Subject { get; set; }
		public string Body { get; set; }
		public EmailMessageBodyType BodyType { get; set; }
		public List<string> ToRecipients { get; } = new List<string>();
		public List<string> ReplayToRecipients { get; } = new List<string>();
		public List<IEmailAttachment> Attachments { get; } = new List<IEmailAttachment>();
	}

	public sealed class EmailHeader
	{
		public EmailHeader(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; }
		public string Value { get; }
	}

	public interface IEmailMessageWithHeaders : IEmailMessage
	{
		string MessageId { get; }
		List<EmailHeader> Headers { get; }
	}

	/// <summary>
	/// A message with its Message-ID and extra headers.
	/// </summary>
	public sealed class EmailMessageWithHeaders : IEmailMessageWithHeaders
	{
		readonly IEmailMessage _message;

		public EmailMessageWithHeaders(IEmailMessage message) { _message = message; }

		public string MessageId { get; set; }
		public List<EmailHeader> Headers { get; } = new List<EmailHeader>();
		public string Subject => _message.Subject;
		public string Body => _message.Body;
		public EmailMessageBodyType BodyType => _message.BodyType;
		public List<string> ToRecipients => _message.ToRecipients;
		public List<string> ReplayToRecipients => _message.ReplayToRecipients;
		public List<IEmailAttachment> Attachments => _message.Attachments;
	}

	public static class EmailAddressExtensions
	{
		/// <summary>
		/// Splits an address list at ';' and ',', trimmed, with blanks dropped.
		/// </summary>
		public static IEnumerable<string> GetEmails(this string addresses)
		{
			return addresses.Split(';', ',').Select(address => address.Trim()).Where(address => address.Length > 0);
		}

		public static string JoinEmails(this IEnumerable<string> addresses)
		{
			return string.Join("; ", addresses);
		}
	}
}

namespace Enterprise.Backup.MetadataStore.MetadataFiltering
{
	public abstract class MetadataFilteringExpression
	{
		public abstract bool IsMatch(Metadata metadata);
	}

	public enum BinaryPredicateTypes
	{
		Equal
	}

	public sealed class BinaryPredicate : MetadataFilteringExpression
	{
		readonly string _field;
		readonly BinaryPredicateTypes _type;
		readonly object _value;

		public BinaryPredicate(string field, BinaryPredicateTypes type, object value)
		{
			_field = field;
			_type = type;
			_value = value;
		}

		public override bool IsMatch(Metadata metadata) => _type == BinaryPredicateTypes.Equal && Equals(metadata[_field], _value);
	}
}

namespace Enterprise.Backup.MetadataStore
{
	/// <summary>
	/// One item's named fields; an absent field reads as null.
	/// </summary>
	public sealed class Metadata
	{
		readonly Dictionary<string, object> _fields = new Dictionary<string, object>();

		public long MetadataId { get; set; }

		public object this[string field]
		{
			get => _fields.TryGetValue(field, out var value) ? value : null;
			set => _fields[field] = value;
		}
	}

	public sealed class MetadataProvidingCriteria
	{
		public MetadataFilteringExpression Filter { get; set; }
	}

	public sealed class MetadataProvidingResult
	{
		public Metadata[] Metadata { get; set; }
	}

	public sealed class StatisticsCalculationParameters
	{
		public MetadataFilteringExpression Filter { get; set; }
	}

	public sealed class StatisticsCalculationResult
	{
		public ulong TotalSize { get; set; }
	}

	public interface IMetadataProvider
	{
		Metadata GetMetadataById(long metadataId);
		MetadataProvidingResult GetMetadata(MetadataProvidingCriteria metadataProvidingCriteria);
		StatisticsCalculationResult[] CalculateStatistics(StatisticsCalculationParameters parameters);
	}

	public static class MetadataProviderExtensions
	{
		public static StatisticsCalculationResult GetBriefCollectionSummary(this IMetadataProvider metadataProvider, MetadataFilteringExpression filter)
		{
			return metadataProvider.CalculateStatistics(new StatisticsCalculationParameters { Filter = filter })[0];
		}

		/// <summary>
		/// Oldest first by "TimeAdded", as a snapshot, so items may be deleted while it is enumerated.
		/// </summary>
		public static IEnumerable<Metadata> EnumerateMetadata(this IMetadataProvider metadataProvider, MetadataFilteringExpression filter)
		{
			return metadataProvider.GetMetadata(new MetadataProvidingCriteria { Filter = filter }).Metadata.OrderBy(metadata => metadata["TimeAdded"]).ToArray();
		}
	}

	public interface IMetadataCleaner
	{
		void DeleteMetadata(long metadataId, Action onMetadataDeleting = null);
		void DeleteFilteredMetadata(MetadataFilteringExpression metadataFilteringExpression);
	}

	public interface IAsyncMetadataInserter
	{
		void InsertMetadata(Metadata metadata, Action onInserted, bool waitForInsertion);
	}

	public interface IMetadataStoreFacade
	{
		IMetadataProvider MetadataProvider { get; }
		IMetadataCleaner MetadataCleaner { get; }
		IAsyncMetadataInserter AsyncMetadataInserter { get; }
	}

	/// <summary>
	/// The metadata database: items get ids 1, 2, … in insertion order and are listed in it.
	/// Inserting is done at once.
	/// </summary>
	public sealed class InMemoryMetadataStore : IMetadataStoreFacade, IMetadataProvider, IMetadataCleaner, IAsyncMetadataInserter
	{
		readonly SortedDictionary<long, Metadata> _items = new SortedDictionary<long, Metadata>();
		long _lastId;

		public IMetadataProvider MetadataProvider => this;
		public IMetadataCleaner MetadataCleaner => this;
		public IAsyncMetadataInserter AsyncMetadataInserter => this;

		public void InsertMetadata(Metadata metadata, Action onInserted, bool waitForInsertion)
		{
			metadata.MetadataId = ++_lastId;
			_items.Add(metadata.MetadataId, metadata);
			onInserted();
		}

		public Metadata GetMetadataById(long metadataId)
		{
			return _items.TryGetValue(metadataId, out var metadata) ? metadata : throw new KeyNotFoundException("No metadata with id " + metadataId + ".");
		}

		public MetadataProvidingResult GetMetadata(MetadataProvidingCriteria metadataProvidingCriteria)
		{
			return new MetadataProvidingResult { Metadata = _items.Values.Where(metadataProvidingCriteria.Filter.IsMatch).ToArray() };
		}

		public StatisticsCalculationResult[] CalculateStatistics(StatisticsCalculationParameters parameters)
		{
			var items = _items.Values.Where(parameters.Filter.IsMatch);
			return new[] { new StatisticsCalculationResult { TotalSize = items.Aggregate(0ul, (sum, metadata) => sum + Convert.ToUInt64(metadata["Size"])) } };
		}

		public void DeleteMetadata(long metadataId, Action onMetadataDeleting = null)
		{
			GetMetadataById(metadataId);
			onMetadataDeleting?.Invoke();
			_items.Remove(metadataId);
		}

		public void DeleteFilteredMetadata(MetadataFilteringExpression metadataFilteringExpression)
		{
			foreach (var metadata in _items.Values.Where(metadataFilteringExpression.IsMatch).ToArray())
				_items.Remove(metadata.MetadataId);
		}
	}
}

namespace Enterprise.ObjectStore
{
	public interface IStoreObject : IDisposable
	{
		Guid Id { get; }
		Stream Stream { get; }
	}

	public sealed class StoreObject : IStoreObject
	{
		public StoreObject(Guid id, Stream stream)
		{
			Id = id;
			Stream = stream;
		}

		public Guid Id { get; }
		public Stream Stream { get; }

		public void Dispose() => Stream.Dispose();
	}

	public interface IPersistentStore
	{
		void MakePersistentCopy(Guid id, Stream stream);
		Stream OpenForRead(Guid id);
		void DeleteObject(Guid id);
	}

	/// <summary>
	/// Keeps each object as one file, named by its id, in a folder.
	/// </summary>
	public sealed class FolderPersistentStore : IPersistentStore
	{
		readonly string _folder;

		public FolderPersistentStore(string folder)
		{
			_folder = folder;
			Directory.CreateDirectory(folder);
		}

		public void MakePersistentCopy(Guid id, Stream stream)
		{
			using (var file = File.Create(GetPath(id)))
				stream.CopyTo(file);
		}

		public Stream OpenForRead(Guid id) => File.OpenRead(GetPath(id));

		public void DeleteObject(Guid id) => File.Delete(GetPath(id));

		string GetPath(Guid id) => Path.Combine(_folder, id.ToString("N"));
	}
}

namespace Enterprise.Backup
{
	public sealed class MetadataProperties
	{
		public Guid StoreObjectId { get; set; }
		public ulong Size { get; set; }
		public DateTime TimeAdded { get; set; }
	}

	public interface IStoreObjectPropertiesProvider
	{
		MetadataProperties GetMetadataProperties(Metadata metadata);
	}

	/// <summary>
	/// Reads the fields "StoreObjectId", "Size" and "TimeAdded".
	/// </summary>
	public sealed class StoreObjectPropertiesProvider : IStoreObjectPropertiesProvider
	{
		public MetadataProperties GetMetadataProperties(Metadata metadata)
		{
			return new MetadataProperties
			{
				StoreObjectId = (Guid) metadata["StoreObjectId"],
				Size = Convert.ToUInt64(metadata["Size"]),
				TimeAdded = (DateTime) metadata["TimeAdded"]
			};
		}
	}
}

namespace Enterprise.Backup.Events
{
	/// <summary>
	/// Raises the deletion events for the host to handle.
	/// </summary>
	public class QuarantineBackupEventManager
	{
		public event Action<Metadata> ObjectDeletedByUser;
		public event Action<Metadata> ObjectDeletedByProduct;

		public void OnObjectDeletedByUser(Metadata metadata) => ObjectDeletedByUser?.Invoke(metadata);

		public void OnObjectDeletedByProduct(Metadata metadata) => ObjectDeletedByProduct?.Invoke(metadata);
	}
}
