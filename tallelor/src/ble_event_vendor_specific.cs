using System;

namespace tallelor
{
  /// <summary>
  /// vendor specific event
  /// </summary>
  internal class ble_event_vendor_specific : ble_event
  {
    #region константы
    /// <summary>
    /// код события
    /// </summary>
    public const byte EventCode = 0xFF;
  
    #endregion

    #region поля
    /// <summary>
    /// код vendor specific события
    /// </summary>
    public readonly UInt16 vendor_code;
    #endregion

    /// <summary>
    /// инициализация
    /// </summary>
    /// <param name="raw_data">сырые данные</param>
    /// <exception cref="System.Exception">неверный код события или размер данных</exception>
    public ble_event_vendor_specific(byte[] raw_data) :
      base(raw_data)
    {
      // проверяем код события
      if (code != EventCode)
        throw new Exception("Неверный код события \"Venfir specific\"!");

      // проверяем размер
      if (data.Length < 2)
        throw new Exception("Неверный размер события \"Venfir specific\"!");

      // The first two data bytes, little-endian, are the vendor code. At least two data bytes are
      // required.
      vendor_code = BitConverter.ToUInt16(data, 0);
    }
  }
}
