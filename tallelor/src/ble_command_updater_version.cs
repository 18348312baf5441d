using System;

namespace tallelor
{
  /// <summary>
  /// команда updater version
  /// </summary>
  /// <remarks>
  /// параметров не имеет
  /// </remarks>
  internal class ble_command_updater_version : ble_command
  {
    /// <summary>
    /// Sent with no parameters.
    /// </summary>
    public const UInt16 CommandCode = 0xFC22;

    public ble_command_updater_version() : base(CommandCode)
    {
    }
  }
}
