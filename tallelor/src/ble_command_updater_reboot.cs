using System;

namespace tallelor
{
  /// <summary>
  /// команда updater reboot
  /// </summary>
  /// <remarks>
  /// параметров не имеет
  /// </remarks>
  internal class ble_command_updater_reboot : ble_command
  {
    /// <summary>
    /// Sent with no parameters. The reply can be either a command complete or an initialized event.
    /// </summary>
    public const UInt16 CommandCode = 0xFC21;

    public ble_command_updater_reboot() : base(CommandCode)
    {
    }
  }
}
