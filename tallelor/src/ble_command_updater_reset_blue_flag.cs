using System;

namespace tallelor
{
  /// <summary>
  /// команда updater reset blue flag
  /// </summary>
  /// <remarks>параметров не имеет</remarks>
  internal class ble_command_updater_reset_blue_flag : ble_command
  {
    /// <summary>
    /// Sent with no parameters after a CRC match.
    /// </summary>
    public const UInt16 CommandCode = 0xFC25;

    public ble_command_updater_reset_blue_flag() : base(CommandCode)
    {
    }
  }
}
