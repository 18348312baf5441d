using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace tallelor
{
  /// <summary>
  /// Drives the whole update as a state machine. Each Process call does one step and returns, so
  /// the caller keeps polling until IsWorking turns false. An instance runs through the sequence
  /// only once, because erase_page and write_size are never reset.
  /// </summary>
  internal class bluetooth_updater : IDisposable
  {
    #region константы
    // page size для blue nrg
    private const int PageSize = 2048;
    // таймаут чтения ответа
    private const int ReadTimeout_ms = 5000;
    // задержка между сигналами Reset
    private const int SignalDelay_ms = 50;
    #endregion

    #region перечисления
    private enum WorkState
    {
      begin = 0,
      read_initialized_event,
      send_updater_start,
      read_updater_start_response,
      send_updater_buffer_size,
      read_updater_buffer_size_response,
      send_updater_erase_blue_flag,
      read_updater_erase_blue_flag_response,
      send_updater_erase_sector,
      read_updater_erase_sector_response,
      send_updater_write_data_block,
      read_updater_write_data_block_response,
      send_updater_read_data_block,
      read_updater_read_data_block_response,
      send_updater_erase_ifr_sector,
      read_updater_erase_ifr_sector_response,
      send_updater_write_ifr_data_block,
      read_updater_write_ifr_data_block_response,
      send_updater_calculate_crc,
      read_updater_calculate_crc_response,
      send_updater_reset_blue_flag,
      read_updater_reset_blue_flag_response,
      send_updater_reboot,
      read_updater_reboot_response,
      end
    }
    #endregion

    #region поля

    // состояние
    private WorkState state = WorkState.begin;

    // прошивка
    private List<byte> firmware = new List<byte>();

    // управляющий сигнал
    private SerialPort port;

    // файл прошивки
    private blue_nrg_firmware_file firmware_file;
    // размер буфера
    private int buffer_size;
    // таймер чтения ответа
    private timer read_timer = new timer(ReadTimeout_ms);

    // входной буфер
    private List<byte> in_buffer = new List<byte>();

    // буфер страницы
    private List<byte> page_bytes = new List<byte>();

    // номер сектора для стирания
    private uint erase_page = 1;

    // размер записанных данных
    private int write_size = 0;

    // длина части данных для записи
    private int write_data_part_length;

    // CRC записанной программы не совпал
    private bool is_crc_error = false;

    // прогресс
    private double progress = 0;
    /// <summary>
    /// Set once the buffer size is known, so that the whole run sums to about 100. See
    /// ReadUpdaterBufferSizeResponse.
    /// </summary>
    private double progress_step = 0;

    // файлы для логирования
    private log_file logging_file;

    #endregion

    #region свойства

    #region IsWorking
    private bool is_working;

    /// <summary>
    /// признак того, что работа продолжается
    /// </summary>
    public bool IsWorking
    {
      get
      {
        return is_working;
      }
      private set
      {
        is_working = value;
      }
    }
    #endregion

    #region progress
    private int _progress;

    /// <summary>
    /// текущий прогресс
    /// </summary>
    public int Progress
    {
      get
      {
        return _progress;
      }
      private set
      {
        _progress = value;
      }
    }
    #endregion

    #endregion

    #region методы

    #region инициализация и завершение
    /// <summary>
    /// инициализация работы с прошивкой из файла
    /// </summary>
    /// <param name="serial_port_name">имя сери порта</param>
    /// <param name="serial_port_baudrate">битрейт сери порта</param>
    /// <param name="firmware_file_name">имя файла с прошивкой</param>
    /// <exception cref="System.Exception">неверный файл прошивки</exception>
    public bluetooth_updater(string serial_port_name, int serial_port_baudrate, string firmware_file_name)
    {
      if (string.IsNullOrEmpty(firmware_file_name))
        throw new Exception(localization.Instance().bluetooth_updater_no_firmware_file_name_error);

      // создаем и проверяем файл
      firmware_file = new blue_nrg_firmware_file(firmware_file_name);

      // заполняем массив
      firmware.AddRange(firmware_file.firmware_sectors);
      // The image is the firmware sectors followed by the IFR sector data. Write offsets and the
      // local CRC both index this combined array, so the order matters.
      firmware.AddRange(firmware_file.ifr_sector.RawData);

      // инициализируем работу
      Init(serial_port_name, serial_port_baudrate);
    }

    /// <summary>
    /// инициализация работы с прошивкой из массива
    /// </summary>
    /// <param name="serial_port_name">имя сери порта</param>
    /// <param name="serial_port_baudrate">битрейт сери порта</param>
    /// <param name="firmware">массив с прошивкой</param>
    /// <exception cref="System.Exception">неверный файл прошивки</exception>
    public bluetooth_updater(string serial_port_name, int serial_port_baudrate, byte[] firmware)
    {
      if (firmware == null)
        throw new Exception(localization.Instance().bluetooth_updater_no_firmware_error);

      // 67584 bytes is a whole image, as blue_nrg_firmware_file requires of a .img: boot sector,
      // firmware sectors and IFR. Any other length is rejected before the port is opened.
      if (firmware.Length != 67584)
        throw new Exception(localization.Instance().bluetooth_updater_firmware_size_error);

      // заполняем массив: as from a file, the image from the first firmware sector on (65536 bytes)
      this.firmware.AddRange(firmware.Skip(blue_nrg_firmware_file.FirmwareFirstSectorOffset));

      // инициализируем работу
      Init(serial_port_name, serial_port_baudrate);
    }

    /// <summary>
    /// инициализация внутренних классов работы
    /// </summary>
    /// <param name="serial_port_name">имя сери порта</param>
    /// <param name="serial_port_baudrate">битрейт сери порта</param>
    /// <exception cref="System.Exception">неверно задан порт или скорость,неверный файл прошивки,ошибка открытия порта или сброса в рабочий режим</exception>
    private void Init(string serial_port_name, int serial_port_baudrate)
    {
      // проверяем параметры
      if (string.IsNullOrEmpty(serial_port_name))
        throw new Exception(localization.Instance().no_serial_port_name_error);

      if (serial_port_baudrate < 1)
        throw new Exception(localization.Instance().invalid_baudrate_error);

      // открываем сери порт - обработаем возможные ошибки
      port = new SerialPort(serial_port_name, serial_port_baudrate);
      // The control lines are set after Open. RTS is held high and DTR rests low, because Reset
      // drives the module by pulsing DTR.
      port.Open();
      port.Handshake = Handshake.None;
      port.RtsEnable = true;
      port.DtrEnable = false;

      // признаки работы
      IsWorking = true;

      // открываем файлы
      logging_file = new log_file("log\\" + serial_port_name + "_bluetooth_updater.log", true, true);

      // пишем сообщения 
      WriteLog("starting...");
    }

    /// <summary>
    /// завершение работы
    /// </summary>
    public void Dispose()
    {
      // Each release is wrapped on its own so that a failure closing the port does not leave the
      // log file open.
      try
      {
        // закрываем сери порт
        port.Dispose();
      }
      catch {  }

      // A failure here is swallowed so that Dispose never throws.
      try
      {
        // закрываем файлы
        logging_file.Dispose();
      }
      catch { }
    }
    #endregion

    /// <summary>
    /// Сброс помощью управляющих сигналов
    /// </summary>
    private void Reset()
    {
      // перевести блютуз в режим updater
      Thread.Sleep(SignalDelay_ms);
      // DTR goes high for 50 ms with 50 ms settling on either side, which blocks the calling
      // thread for about 150 ms.
      port.DtrEnable = true;
      Thread.Sleep(SignalDelay_ms);
      port.DtrEnable = false;
      Thread.Sleep(SignalDelay_ms);
    }

    /// <summary>
    /// увеличить progress
    /// </summary>
    private void IncrementProgress()
    {
      progress += progress_step;
      // Rounding up makes a partial step show at once. For example, a step of 2.5 after three
      // increments gives 7.5, which is shown as 8.
      Progress = (int)Math.Ceiling(progress);
    }

    /// <summary>
    /// запись в лог файл и консоль
    /// </summary>
    /// <param name="str">сообщение</param>
    private void WriteLog(string str)
    {
      try
      {
        logging_file.Write(str, true);
      }
      catch { }
    }

    /// <summary>
    /// чтение в буфер данных из нужного порта
    /// </summary>
    private void ReadToBuffer()
    {
      // проверяем данные в порту
      int bytes_to_read = port.BytesToRead;
      // Reads only what has already arrived, so Process never blocks waiting for bytes.
      if (bytes_to_read > 0)
      {
        // читаем в буфер
        byte[] data = new byte[bytes_to_read];
        port.Read(data, 0, bytes_to_read);
        in_buffer.AddRange(data);
        // Bytes are logged as space-separated hex, for example "04 0E 04".
        WriteLog("read: " + BitConverter.ToString(data).Replace('-', ' '));
      }
    }

    /// <summary>
    /// отправка команды с учетом системы
    /// </summary>
    /// <param name="cmd">команда</param>
    /// <param name="next_state">следующее состояние</param>
    private void SendCommand(ble_command cmd, WorkState next_state)
    {
      // очищаем буфер
      in_buffer.Clear();

      // отправляем команду
      port.Write(cmd.body, 0, cmd.body.Length);

      // запускаем таймер
      read_timer.Start();

      // записываем в лог
      WriteLog("write: " + BitConverter.ToString(cmd.body).Replace('-', ' '));

      // новое состояние
      state = next_state;
    }

    /// <summary>
    /// чтение ответа
    /// </summary>
    /// <returns>событие</returns>
    /// <exception cref="System.Exception">истек таймаут ответа</exception>
    private ble_event ReadResponse()
    {
      // событие
      ble_event result = null;

      // не истек таймаут
      if (read_timer.IsTimeout())
        throw new Exception(localization.Instance().no_response_error);

      // есть данные в буфере
      if (in_buffer.Count > 0)
      {
        // Consumed bytes, including any junk before the frame, are removed from in_buffer. A null
        // result means no complete known event yet, and the caller stays in the same state on the
        // next poll.
        result = ble_event.FindEvent(in_buffer, true);
      }

      return result;
    }

    /// <summary>
    /// основная логика с учетом состояния
    /// </summary>
    /// <exception cref="System.Exception">определенная ошибка</exception>
    public void Process()
    {
      // Every failure is logged and rethrown with a "Bluetooth: " prefix. The state is left
      // unchanged when this happens.
      try
      {
        // read to buffer
        ReadToBuffer();

        // ifnothing to do write
        switch (state)
        {
          case WorkState.begin:
            Begin();
            break;

          case WorkState.read_initialized_event:
            ReadInitializedEvent();
            break;

          case WorkState.send_updater_start:
            SendUpdaterStart();
            break;

          case WorkState.read_updater_start_response:
            ReadUpdaterStartResponse();
            break;

          case WorkState.send_updater_buffer_size:
            SendUpdaterBufferSize();
            break;

          case WorkState.read_updater_buffer_size_response:
            ReadUpdaterBufferSizeResponse();
            break;

          case WorkState.send_updater_erase_blue_flag:
            SendUpdaterEraseBlueFlag();
            break;

          case WorkState.read_updater_erase_blue_flag_response:
            ReadUpdaterEraseBlueFlagResponse();
            break;

          case WorkState.send_updater_erase_sector:
            SendUpdaterEraseSector();
            break;

          case WorkState.read_updater_erase_sector_response:
            ReadUpdaterEraseSectorResponse();
            break;

          case WorkState.send_updater_write_data_block:
            SendUpdaterWriteDataBlock();
            break;

          case WorkState.read_updater_write_data_block_response:
            ReadUpdaterWriteDataBlockResponse();
            break;

          case WorkState.send_updater_reset_blue_flag:
            SendUpdaterResetBlueFlag();
            break;

          case WorkState.read_updater_reset_blue_flag_response:
            ReadUpdaterResetBlueFlagResponse();
            break;

          case WorkState.send_updater_calculate_crc:
            SendUpdaterCalculateCRC();
            break;

          case WorkState.read_updater_calculate_crc_response:
            ReadUpdaterCalculateCrcResponse();
            break;

          case WorkState.send_updater_reboot:
            SendUpdaterReboot();
            break;

          case WorkState.read_updater_reboot_response:
            ReadUpdaterRebootResponse();
            break;

          case WorkState.end:
            IsWorking = false;
            break;
        }
      }
      catch (Exception e)
      {
        WriteLog("error: " + e.Message);
        throw new Exception("Bluetooth: " + e.Message, e);
      }
    }

    /// <summary>
    /// сброс блютуза
    /// </summary>
    private void Begin()
    {
      // перевести блютуз в режим updater
      WriteLog("reseting...");
      // No command is sent here. The timer is started anyway, so the module has the same 5 s read
      // timeout to report its initialized event after the DTR pulse.
      Reset();

      // запускаем таймер
      read_timer.Start();

      // новое состояние
      state = WorkState.read_initialized_event;
    }

    /// <summary>
    /// чтение события initialized event после reset
    /// </summary>
    /// <exception cref="System.Exception">ошибка перехода в updater</exception>
    private void ReadInitializedEvent()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        // проверяем это событие
        if (ev is ble_event_evt_blue_initialized)
        {
          var initialized_event = ev as ble_event_evt_blue_initialized;
          // Every reason is logged. Only the three updater reasons skip the start command; a
          // normal boot goes on to send updater start. Events of other types are dropped and
          // polling continues until the timeout.
          if (initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_command)
            WriteLog("update reason: command");
          if (initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_bad_ble_flag)
            WriteLog("update reason: bad ble flag");
          if (initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_irq_pin_low)
            WriteLog("update reason: irq pin low");
          if (initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.application_started_properly)
            WriteLog("normal boot");

          // проверяем режим
          if (initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_command ||
              initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_bad_ble_flag ||
              initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_irq_pin_low)
          {
            // перешли в режим updater`а
            state = WorkState.send_updater_buffer_size;
          }
          else
            // отправляем команду updater start
            state = WorkState.send_updater_start;
        }
      }
    }

    /// <summary>
    /// отправка updater start
    /// </summary>
    private void SendUpdaterStart()
    {
      // In_buffer is cleared inside SendCommand, so bytes that arrived before this command cannot
      // be taken as its reply.
      SendCommand(new ble_command_updater_start(), WorkState.read_updater_start_response);
    }

    /// <summary>
    /// чтение ответа на updater start
    /// </summary>
    /// <exception cref="System.Exception">ошибка перехода в updater</exception>
    private void ReadUpdaterStartResponse()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        // проверяем это событие
        if (ev is ble_event_evt_blue_initialized)
        {
          var initialized_event = ev as ble_event_evt_blue_initialized;
          if (initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_command)
            WriteLog("update reason: command");
          if (initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_bad_ble_flag)
            WriteLog("update reason: bad ble flag");
          if (initialized_event.reason == ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_irq_pin_low)
            WriteLog("update reason: irq pin low");

          // проверяем режим
          if (initialized_event.reason != ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_command &&
              initialized_event.reason != ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_bad_ble_flag &&
              initialized_event.reason != ble_event_evt_blue_initialized.ReasonCode.updater_mode_because_irq_pin_low)
          {
            // After updater start, anything but an updater-mode reason ends the run with an error.
            throw new Exception(localization.Instance().bluetooth_updater_enter_boot_mode_error);
          }
          else
            // перешли в режим updater`а
            state = WorkState.send_updater_buffer_size;
        }
      }
    }

    /// <summary>
    /// отправка updater buffer size
    /// </summary>
    private void SendUpdaterBufferSize()
    {
      SendCommand(new ble_command_updater_buffer_size(), WorkState.read_updater_buffer_size_response);
    }

    /// <summary>
    /// чтение ответа на get buffer size
    /// </summary>
    /// <exception cref="System.Exception">ошибка получения размера буфера</exception>
    private void ReadUpdaterBufferSizeResponse()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        // проверяем это событие ble_event_hci_command_complete
        if (ev is ble_event_hci_command_complete)
        {
          var complete_event = ev as ble_event_hci_command_complete;
          if (complete_event.status != ble_event_hci_command_complete.StatusSuccess)
            throw new Exception(localization.Instance().bluetooth_updater_get_buffer_size_error);

          // размер буфера
          buffer_size = BitConverter.ToUInt16(complete_event.other_data, 0);

          // progresss
          int total_packets = firmware.Count / buffer_size;
          if (firmware.Count % buffer_size > 0)
            total_packets++;

          // The 6 extra steps are the IncrementProgress calls outside data writing: buffer size,
          // flag erase, end of erase, CRC, flag reset and reboot. Example: 65536 bytes with a
          // 256-byte buffer gives 256 packets, plus 6 makes 262, so each step is about 0.38.
          total_packets += 6;

          progress_step = 100.0 / total_packets;
          IncrementProgress();

          WriteLog("buffer size: " + buffer_size.ToString());

          // отправляем команду erase blue flag
          state = WorkState.send_updater_erase_blue_flag;
        }
      }
    }

    /// <summary>
    /// отправка updater erase blue flag
    /// </summary>
    private void SendUpdaterEraseBlueFlag()
    {
      SendCommand(new ble_command_updater_erase_blue_flag(), WorkState.read_updater_erase_blue_flag_response);
    }

    /// <summary>
    /// чтение ответа на erase blue flag
    /// </summary>
    /// <exception cref="System.Exception">ошибка stcb</exception>
    private void ReadUpdaterEraseBlueFlagResponse()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        // проверяем это событие ble_event_hci_command_complete
        if (ev is ble_event_hci_command_complete)
        {
          var complete_event = ev as ble_event_hci_command_complete;
          if (complete_event.status != ble_event_hci_command_complete.StatusSuccess)
            throw new Exception(localization.Instance().bluetooth_updater_set_firmware_update_flag_size_error);

          // erase blue flag done
          WriteLog("updater flag erase done...");

          // progress
          IncrementProgress();

          // отправляем команду erase page
          state = WorkState.send_updater_erase_sector;
        }
      }
    }

    /// <summary>
    /// отправка updater erase sector
    /// </summary>
    private void SendUpdaterEraseSector()
    {

      // проверяем границы
      if (erase_page <= ble_command.MaxValidSectorNumber)
      {
        // отправляем команду
        SendCommand(new ble_command_updater_erase_sector(erase_page), WorkState.read_updater_erase_sector_response);
        WriteLog("erasing page: " + erase_page.ToString());
      }
      else
      {
        // progress
        IncrementProgress();

        // пишем в память
        state = WorkState.send_updater_write_data_block;
      }
    }

    /// <summary>
    /// чтение ответа на erase sector
    /// </summary>
    /// <exception cref="System.Exception">ошибка stcb</exception>
    private void ReadUpdaterEraseSectorResponse()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        // проверяем это событие ble_event_hci_command_complete
        if (ev is ble_event_hci_command_complete)
        {
          var complete_event = ev as ble_event_hci_command_complete;
          if (complete_event.status != ble_event_hci_command_complete.StatusSuccess)
            throw new Exception(localization.Instance().bluetooth_updater_erase_sector_error);

          // увеличиваем счетчик
          erase_page++;

          // отправляем команду erase page
          state = WorkState.send_updater_erase_sector;
        }
      }
    }

    /// <summary>
    /// отправка updater write data block
    /// </summary>
    private void SendUpdaterWriteDataBlock()
    {
      // проверяем граници
      if (write_size < firmware.Count && write_size < ble_command.MaxDataSize)
      {
        // определяем размер части
        write_data_part_length = ((firmware.Count - write_size) >= buffer_size) ? buffer_size : (firmware.Count - write_size);

        // копируем данные
        byte[] data_part = firmware.GetRange(write_size, write_data_part_length).ToArray();

        // отправляем команду
        SendCommand(new ble_command_updater_write_data_block(
          new ble_command_updater_write_data_block.data_block((uint)write_size, data_part)),
          WorkState.read_updater_write_data_block_response);

        // The logged address is the write command's, from the start of page 1.
        WriteLog("writing at: " + (ble_command_updater_write_data_block.data_block.StartAddress + write_size).ToString("X8") + " " + write_data_part_length.ToString() + " bytes");
      }
      else
      {
        // нет данных для записи
        // переходим к расчету crc
        state = WorkState.send_updater_calculate_crc;
      }
    }

    /// <summary>
    /// чтение ответа на write data block
    /// </summary>
    /// <exception cref="System.Exception">ошибка stcb</exception>
    private void ReadUpdaterWriteDataBlockResponse()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        // проверяем это событие ble_event_hci_command_complete
        if (ev is ble_event_hci_command_complete)
        {
          var complete_event = ev as ble_event_hci_command_complete;
          if (complete_event.status != ble_event_hci_command_complete.StatusSuccess)
            throw new Exception(localization.Instance().bluetooth_updater_write_error);

          // увеличиваем количество прочитанных байт
          write_size += write_data_part_length;

          // progress
          IncrementProgress();

          // отправляем команду write data block
          state = WorkState.send_updater_write_data_block;
        }
      }
    }

    /// <summary>
    /// отправка updater calculate crc
    /// </summary>
    private void SendUpdaterCalculateCRC()
    {
      // отправляем команду
      SendCommand(new ble_command_updater_calculate_crc(new ble_command_updater_calculate_crc.data_block(1, 32)), WorkState.read_updater_calculate_crc_response);
    }

    /// <summary>
    /// чтение ответа на calculate crc
    /// </summary>
    /// <exception cref="System.Exception">ошибка stcb</exception>
    private void ReadUpdaterCalculateCrcResponse()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        // проверяем это событие ble_event_hci_command_complete
        if (ev is ble_event_hci_command_complete)
        {
          var complete_event = ev as ble_event_hci_command_complete;
          if (complete_event.status != ble_event_hci_command_complete.StatusSuccess || complete_event.other_data.Length != 4)
            throw new Exception(localization.Instance().bluetooth_updater_get_crc_error);

          // crcы
          uint dev_crc_value = BitConverter.ToUInt32(complete_event.other_data, 0);
          // The local CRC covers the whole firmware array, 65536 bytes as written to pages 1..32,
          // using the word-wise algorithm in checksum.
          uint crc_value = checksum.updater_calc_crc(firmware.ToArray());

          // проверяем
          if (dev_crc_value == crc_value)
          {
            WriteLog("CRC match...");

            // отправляем команду erase flag
            state = WorkState.send_updater_reset_blue_flag;
          }
          else
          {
            WriteLog("ERROR! Invalid CRC!!!");
            // On a mismatch the flag reset is skipped but the module is still rebooted. Its answer
            // to the reboot then ends the run with the CRC error.
            is_crc_error = true;
            state = WorkState.send_updater_reboot;
          }


          // progress
          IncrementProgress();
        }
      }
    }

    /// <summary>
    /// отправка updater reset_blue_flag
    /// </summary>
    private void SendUpdaterResetBlueFlag()
    {
      SendCommand(new ble_command_updater_reset_blue_flag(), WorkState.read_updater_reset_blue_flag_response); 
    }

    /// <summary>
    /// чтение ответа на updater reset_blue_flag
    /// </summary>
    /// <exception cref="System.Exception">ошибка stcb</exception>
    private void ReadUpdaterResetBlueFlagResponse()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        // проверяем это событие ble_event_hci_command_complete
        if (ev is ble_event_hci_command_complete)
        {
          var complete_event = ev as ble_event_hci_command_complete;
          if (complete_event.status != ble_event_hci_command_complete.StatusSuccess)
          {
            WriteLog("updater flag reset invalid status...");
            throw new Exception(localization.Instance().bluetooth_updater_reset_firmware_update_flag_size_error);
          }

          // updater flag done
          WriteLog("updater flag reset done...");

          // progress
          IncrementProgress();

          // переходим к следующей команде
          state = WorkState.send_updater_reboot;
        }
      }
    }

    /// <summary>
    /// отправка updater reboot
    /// </summary>
    private void SendUpdaterReboot()
    {
      SendCommand(new ble_command_updater_reboot(), WorkState.read_updater_reboot_response);
    }

    /// <summary>
    /// чтение ответа на updater reboot
    /// </summary>
    private void ReadUpdaterRebootResponse()
    {
      // чтение сообщения
      ble_event ev = ReadResponse();

      // найдено событие
      if (ev != null)
      {
        if (is_crc_error)
          throw new Exception(localization.Instance().bluetooth_updater_invalid_crc_error);

        // проверяем это событие ble_event_hci_command_complete
        if (ev is ble_event_hci_command_complete)
        {
          var complete_event = ev as ble_event_hci_command_complete;
          if (complete_event.status != ble_event_hci_command_complete.StatusSuccess)
            throw new Exception(localization.Instance().bluetooth_updater_reboot_error);

          // updater flag done
          WriteLog("updater reboot done...");

          // переходим к следующей команде
          state = WorkState.end;
        }
        else if (ev is ble_event_evt_blue_initialized)
        {
          var initialized_event = ev as ble_event_evt_blue_initialized;
          // The reboot may be answered either by a command complete or by a fresh initialized
          // event. After the event, only a normal application start is accepted.
          if (initialized_event.reason != ble_event_evt_blue_initialized.ReasonCode.application_started_properly)
            throw new Exception(localization.Instance().bluetooth_updater_exit_mode_error);

          // updater flag done
          WriteLog("updater reboot done...");

          // end
          state = WorkState.end;
        }

        // progress
        IncrementProgress();
      }
    }
    #endregion
  }
}
