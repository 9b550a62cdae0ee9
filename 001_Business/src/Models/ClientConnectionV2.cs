/*
 * One connection of a client: its connection id, version, type, display name, connect time and an
 * optional reconnect time.
 */
namespace Business.Models
{
    public class ClientConnectionV2
    {
      public string ConnectionId { get; set; } = null;

      public string Version { get; set; }
      public string ClientType { get; set; }
      public string DisplayName { get; set; }
        public DateTime ConnectionTime { get; set; }
        public DateTime ? ReconnectedTime { get; set; }

    }
}
