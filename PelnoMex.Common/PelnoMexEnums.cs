/*
 * Shared enums for platform, menu execution, broadcast priority, hardware, folder mapping, agent,
 * service and queue states. Several use negative values for unknown or error states, and several
 * space their codes by tens.
 */
namespace PelnoMex.Common
{
  public enum EndpointPlatformType
  {
    Unknown = -1,
    Windows = 0,
    MacOS = 1,
    Linux = 2,
    All = 99
  }

  public enum MenuItemExecType
  {
    URL = 0,
    Batch = 1,
    PowerShell = 2
  }

  public enum PartnerBroadcastPriority
  {
    Normal = 0,
    Warning = 10,
    Priority = 20,
    Emergency = 30
  }

  public enum EnclosureType
  {
    Discovered = 0,
    Laptop = 10,
    Desktop = 20,
    Virtual = 30
  }

  /// <summary>
  /// Codes are not contiguous: 1 to 3 are unused, so casts from other sources must match 0, 4 or 5.
  /// </summary>
  public enum DiskMediaType
  {
    Mechanical = 0,
    SSD = 4,
    USB = 5
  }

  public enum FolderMappingType
  {
    AppData = 10,
    Desktop = 20,
    Favorites = 30,
    History = 40,
    LocalApp = 50,
    Music = 60,
    Pictures = 70,
    Video = 80,
    Programs = 90,
    StartMenu = 100,
    Documents = 110,
    Downloads = 120
  }

  public enum AgentStatusType
  {
    OK = 00,
    OnHold = 10,
    InvalidPartner = 20,
    InvalidSetup = 30,
    Uninstall = 40
  }

  /// <summary>
  /// The default value 0 is Unknown, so an uninitialized field reads as Unknown, not Running.
  /// </summary>
  public enum ServiceStatus
  {
    Unknown = 0,
    Running = 1,
    NotRunning = -1
  }

  /// <summary>
  /// No member has the value 0, so an unset field matches none of these statuses, not even Unknown.
  /// </summary>
  public enum Windows11Status
  {
    Unknown = -2,
    Ready = 1,
    NotReady = -1,
    Installed = 2
  }

  public enum OneDriveStatus
  {
    Error = -1,
    Unknown = 0,
    Synced = 1,
    Syncing = 2,
    SharedSynced = 3,
    SharedSyncing = 4,
    ReadOnly = 5

  }

  public enum QueueMessageType
  {
    Endpoint = 1,
    ConnectWiseUpdate = 2,
    AutotaskUpdate = 3
  }
}
