// Stand-in for the maker's integration library (DalsalixBlocks.Integration): written from the callers in src/.
namespace DalsalixBlocks.Integration.Driver.Entities
{
    /// <summary>
    /// Payload and SecurityContext travel as JSON strings.
    /// </summary>
    public class ArcIntegrationEvent
    {
        public string CorrelationId { get; set; }
        public string EventName { get; set; }
        public string SourceName { get; set; }
        public string Payload { get; set; }
        public string SecurityContext { get; set; }
    }

    public class ArcIntegrationAckEvent
    {
        public string CorrelationId { get; set; }
        public MessageForwardStatus AckStatus { get; set; }
    }

    public enum MessageForwardStatus
    {
        Failed,
        Forwarded
    }
}

// src/ imports the namespaces below but uses none of their types; each holds one internal marker so that the import resolves.
namespace DalsalixBlocks.Integration.Driver { internal static class NamespaceMarker { } }
namespace DalsalixBlocks.Integration.Commands { internal static class NamespaceMarker { } }
