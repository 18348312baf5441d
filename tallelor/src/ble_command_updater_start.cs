using System;

namespace tallelor
{
  /// <summary>
  /// команда update_start
  /// </summary>
  /// <remarks>параметров не имеет</remarks>
  internal class ble_command_updater_start : ble_command
  {
    /// <summary>
    /// Sent with no parameters. The module answers with an initialized event.
    /// </summary>
    public const UInt16 CommandCode = 0xFC20;

    public ble_command_updater_start() : base(CommandCode)
    {
    }
  }
}
