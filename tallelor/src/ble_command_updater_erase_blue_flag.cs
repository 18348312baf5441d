using System;

namespace tallelor
{
  /// <summary>
  /// команда updater erase blue flag
  /// </summary>
  /// <remarks>параметров не имеет</remarks>
  internal class ble_command_updater_erase_blue_flag : ble_command
  {
    /// <summary>
    /// Sent with no parameters. A success reply lets erasing go ahead.
    /// </summary>
    public const UInt16 CommandCode = 0xFC24;

    public ble_command_updater_erase_blue_flag() : base(CommandCode)
    {
    }
  }
}
