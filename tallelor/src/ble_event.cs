using System;
using System.Collections.Generic;
using System.Linq;

namespace tallelor
{
  /// <summary>
  /// ble event
  /// </summary>
  internal class ble_event
  {
    #region константы
    /// <summary>
    /// заголовок события
    /// </summary>
    public const byte EventHeader = 0x04;

    /// <summary>
    /// длина заголовка
    /// </summary>
    public const int EventHeaderSize = 3;
    /// <summary>
    /// An event frame is 04, then a code, then a length, then that many data bytes.
    /// </summary>
    public const int EventHeaderIndex = 0;
    public const int EventCodeIndex = 1;
    public const int EventLengthIndex = 2;
    public const int EventDataIndex = 3;

    #endregion

    #region поля
    /// <summary>
    /// код события
    /// </summary>
    public readonly byte code;

    /// <summary>
    /// данные события
    /// </summary>
    public readonly byte[] data;

    /// <summary>
    /// тело события со данными
    /// </summary>
    public readonly byte[] body;
    #endregion

    /// <summary>
    /// конструктор
    /// </summary>
    /// <param name="raw_data">сырые данные</param>
    /// <exception cref="System.Exception">неверный заголовок или длина сообщения</exception>
    public ble_event(byte[] raw_data)
    {
      // проверяем заголовок
      if (raw_data[EventHeaderIndex] != EventHeader)
        throw new Exception("Не обнаружен заголовок сообщения!");

      // проверяем длину
      if (raw_data[EventLengthIndex] + EventHeaderSize != raw_data.Length)
        throw new Exception("Неверная длина сообщения!");

      body = raw_data;
      code = body[EventCodeIndex];
      data = body.Skip(EventDataIndex).Take(raw_data[EventLengthIndex]).ToArray();
    }

    #region находим сообщение в буфере
    /// <summary>
    /// находим события в буфере
    /// </summary>
    /// <param name="data"></param>
    /// <param name="is_remove_found_message"></param>
    /// <returns></returns>
    public static byte[] FindEventBytes(List<byte> data, bool is_remove_found_message = false)
    {
      byte[] result = null;
      try
      {
        // Takes the first 0x04 byte in the buffer as a frame start. Any bytes before it are
        // discarded together with the frame.
        int index_of_message = data.IndexOf(EventHeader);
        if (index_of_message >= 0 && index_of_message + EventLengthIndex < data.Count)
        {
          int data_length = data[index_of_message + EventLengthIndex];
          // An incomplete frame returns null and leaves the buffer untouched, so more bytes can
          // arrive.
          if (index_of_message + EventHeaderSize + data_length <= data.Count)
          {
            result = data.GetRange(index_of_message, EventHeaderSize + data_length).ToArray();
            if (is_remove_found_message)
              data.RemoveRange(0, index_of_message + EventHeaderSize + data_length);
          }
        }
      }
      catch { }

      return result;
    }
    #endregion

    /// <summary>
    /// нахождение определенного события
    /// </summary>
    /// <param name="data">буфер чтения</param>
    /// <param name="is_remove_found_message">чистка существующего носителя</param>
    /// <returns>класс с событием</returns>
    public static ble_event FindEvent(List<byte> data, bool is_remove_found_message = false)
    {
      ble_event ev = null;

      try
      {
        var body = FindEventBytes(data, is_remove_found_message);

        if (body != null)
        {
          // пробуем найти событие
          switch (body[EventCodeIndex])
          {
            case ble_event_hci_command_complete.EventCode:
              ev = new ble_event_hci_command_complete(body);
              break;
            // Every vendor-specific frame is parsed as an initialized event. Any frame that fails
            // to parse, or has an unknown code, yields null, even though its bytes were already
            // removed.
            case ble_event_vendor_specific.EventCode:
              ev = new ble_event_evt_blue_initialized(body);
              break;
          }
        }
      }
      catch { }

      return ev;
    }
  }
}
