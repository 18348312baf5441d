using System;

namespace tallelor
{
  /// <summary>
  /// The data is a 2-byte little-endian event code, 0x0001, followed by one reason byte, 3 bytes in
  /// all. Any other shape or an undefined reason is rejected.
  /// </summary>
  internal class ble_event_evt_blue_initialized : ble_event_vendor_specific
  {
    #region константы
    /// <summary>
    /// код события
    /// </summary>
    public const UInt16 EvtBlueInitialized = 0x0001;

    /// <summary>
    /// размер данных
    /// </summary>
    public const int DataSize = 3;

    /// <summary>
    /// кода причины
    /// </summary>
    public const int ReasonCodeIndex = 2;
    #endregion

    #region перечисления
    /// <summary>
    /// подкод события
    /// </summary>
    public enum ReasonCode : byte
    {
      /// <summary>
      /// нормальный запуск
      /// </summary>
      application_started_properly = 0x01,

      /// <summary>
      /// переход в updater по команде 
      /// </summary>
      updater_mode_because_command = 0x02,

      /// <summary>
      /// переход в updater из-за неисправности ble flag
      /// </summary>
      updater_mode_because_bad_ble_flag = 0x03,

      /// <summary>
      /// переход в updater из-за нуля на irq pin
      /// </summary>
      updater_mode_because_irq_pin_low = 0x04
    }
    #endregion

    #region поля

    /// <summary>
    /// код причины события
    /// </summary>
    public readonly ReasonCode reason;
    #endregion

    /// <summary>
    /// инициализация
    /// </summary>
    /// <param name="raw_data">сырые данные</param>
    public ble_event_evt_blue_initialized(byte[] raw_data) :
      base(raw_data)
    {
      // проверяем что данные есть
      if (data == null || data.Length != DataSize)
        throw new Exception("Неверный формат сообщений инициализации!");

      // проверяем таг
      if (EvtBlueInitialized != BitConverter.ToUInt16(data, 0))
        throw new Exception("Неверный формат сообщений инициализации!");

      // проверяем код причины
      if (!Enum.IsDefined(typeof(ReasonCode), data[ReasonCodeIndex]))
        throw new Exception("Неверное значение причины возникновения события инициализации!");

      // The reason comes from data byte 2, which the check above guarantees is one of the four
      // defined values.
      reason = (ReasonCode)data[ReasonCodeIndex];
    }
  }
}
