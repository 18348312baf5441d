using System;

namespace tallelor
{
  /// <summary>
  /// команда updater buffer size
  /// </summary>
  /// <remarks>параметров не имеет</remarks>
  internal class ble_command_updater_buffer_size : ble_command
  {
    /// <summary>
    /// Sent with no parameters. The reply's first two return bytes carry the buffer size.
    /// </summary>
    public const UInt16 CommandCode = 0xFC23;

    public ble_command_updater_buffer_size() : base(CommandCode)
    {
    }
  }
}
