/*
 * Holds messages as public string fields with built-in Russian defaults, and shares one instance
 * across the program. Instance loads it on first use. Load reads an XML file named in the
 * application settings through XmlSerializer and replaces the shared instance with the object it
 * reads; on any failure, such as a missing or malformed file, it falls back to a fresh object with
 * the defaults. Save writes an instance to the same file. The update manager and the bootloader
 * commands read fields such as localization.Instance().no_serial_port_name_error and pass them as
 * exception messages.
 */
using System;
using System.IO;
using System.Xml.Serialization;

namespace tallelor
{
  public class localization
  {
    // Глобальные переменные класса.
    private static localization self = null;
    
    // Конструктор.
    private localization()
    {
    }
    
    // Получение ссылки на единственный экземпляр класса.
    public static localization Instance()
    {
      // Loads only while no instance exists, so the file is read once; later edits to it take
      // effect only after Load is called again.
      if (self == null)
        Load();
      return self;
    }

    /// <summary>
    /// Load always replaces self, so calling it again rereads the file; references handed out
    /// earlier keep pointing to the old object and its texts.
    /// </summary>
    public static void Load()
    {
      try
      {
        // XmlSerializer maps each public field to an XML element of the same name; a field missing
        // from the file keeps its initializer text.
        XmlSerializer xs = new XmlSerializer(typeof(localization));
        // The path comes from the application settings; a missing file makes the StreamReader
        // throw, which lands in the catch below.
        using (StreamReader sr = new StreamReader(tallelor.Properties.Settings.Default.lib_locale_file_name))
          self = (localization)xs.Deserialize(sr);
      }
      catch
      {
        // The field initializers supply the default texts here.
        self = new localization();
      }
    }
    /// <summary>
    /// Writes the given instance, which need not be the shared one, over the settings file; write
    /// errors are swallowed, so a failed save gives no sign.
    /// </summary>
    public static void Save(localization link)
    {
      try
      {
        XmlSerializer xs = new XmlSerializer(typeof(localization));
        using (StreamWriter sw = new StreamWriter(tallelor.Properties.Settings.Default.lib_locale_file_name))
          xs.Serialize(sw, link);
      }
      catch {}
    }
    
    ///  Переменные локализации.
    // Общие ошибки.
    public string no_serial_port_name_error       = "Не указано имя последовательного порта!";
    /// <summary>
    /// Both update manager constructors throw this for a baud rate of zero or less.
    /// </summary>
    public string invalid_baudrate_error          = "Неверное значение скорости последовательного порта!";

    // Ошибки обработки USART-порта обновлятелей.
    public string no_response_error               = "Нет ответа от устройства!";

    // Ошибки обработки GET-комманды bootloader'а.
    public string cpu_updater_get_response_length_error = "Неверная длина ответа на команду GET!";

    // Ошибки обработки GET-ID-комманды bootloader'а.
    public string cpu_updater_get_id_response_length_error = "Неверная длина ответа на команду GET ID!";

    // Ошибки обработки GET-Version-комманды bootloader'а.
    public string cpu_updater_get_version_response_length_error = "Неверная длина ответа на команду GET Version!";

    // Ошибки обработки Read-Memory-комманды bootloader'а.
    public string cpu_updater_read_memory_invalid_read_length_error = "Неверное количество читаемых байт!";
    
    // Ошибки обработки Write-Memory-комманды bootloader'а.
    public string cpu_updater_write_memory_invalid_write_length_error = "Неверное количество байт для записи!";

    // Ошибки обработки Erase-Memory-комманды bootloader'а.
    public string cpu_updater_erase_page_number_error = "Неверное количество номеров страниц для стирания!";

    // Ошибки обработки Write-Protect-комманды bootloader'а.
    public string cpu_updater_write_protect_invalid_sector_number_error = "Неверное количество кодов секторов!";

    // Update manager errors.
    public string bluetooth_updater_no_firmware_file_name_error = "Не указано имя файла с программой для Bluetooth чипа!";

    // CPU updater errors.
    public string cpu_updater_no_firmware_file_name_error = "Не указано имя файла с программой для CPU чипа!";
    public string cpu_updater_nack_error        = "Ошибка обработки комады (NACK)!";
    public string cpu_updater_ack_not_found_error = "Ошибка обработки комады (ACK не найден)!";
    public string cpu_updater_synchronization_error = "Ошибка синхронизации!";
    public string cpu_updater_get_response_not_found_error = "Нет ответа на команду GET!";
    public string cpu_updater_read_timeout_error = "Таймаут чтения!";
    public string cpu_updater_check_firmware_size_error = "Неверный размер прочитанного ПО!";
    public string cpu_updater_check_firmware_error = "Записанное и прочитанное ПО отличаются!";
    /// <summary>
    /// The byte-array constructor of ble_updater_manager throws this when cpu_firmware is null.
    /// </summary>
    public string cpu_updater_no_firmware_error = "Не задана программа для CPU чипа!";
    /// <summary>
    /// Thrown by the file-name constructor when a Bluetooth firmware name is given without a
    /// translator firmware name; the next field plays the same role for the byte-array constructor.
    /// </summary>
    public string cpu_updater_no_translator_firmware_file_name_error = "Не указано имя файла с программой транслятора команд для CPU чипа!";
    public string cpu_updater_no_translator_firmware_error = "Не указано имя файла с программой транслятора команд для CPU чипа!";
    
    // Bluetooth updater errors.
    public string bluetooth_updater_no_firmware_error        = "Не задана программа для Bluetooth чипа!";
    public string bluetooth_updater_firmware_size_error      = "Невеный размер программы Bluetooth чипа!";
    public string bluetooth_updater_enter_boot_mode_error    = "Ошибка перехода в режим программирование!";
    public string bluetooth_updater_get_buffer_size_error    = "Ошибка запроса размера буфера!";
    public string bluetooth_updater_set_firmware_update_flag_size_error = "Ошибка установки флага перепрошивки!";
    public string bluetooth_updater_erase_sector_error       = "Ошибка выполнения команды очистки сектора!";
    public string bluetooth_updater_write_error              = "Ошибка выполнения команды записи!";
    public string bluetooth_updater_get_crc_error            = "Ошибка выполнения команды запроса CRC!";
    public string bluetooth_updater_invalid_crc_error        = "CRC записанной программы не совпадает!";
    public string bluetooth_updater_reset_firmware_update_flag_size_error = "Ошибка сброса флага перепрошивки!";
    public string bluetooth_updater_reboot_error             = "Ошибка выполнения команды перезагрузки!";
    public string bluetooth_updater_exit_mode_error          = "Ошибка выхода из режима программирования!";
    public string bluetooth_updater_calculate_crc_invalid_start_sector_error    = "Неверный номер начального сектора!";
    public string bluetooth_updater_calculate_crc_invalid_sector_number_error   = "Неверное количество секторов!";
    public string bluetooth_updater_calculate_crc_max_sector_number_error = "Выход за пределы максимального доступного сектора!";
    public string bluetooth_updater_calculate_crc_no_data_error = "Нет данных для подсчета CRC!";
    public string bluetooth_updater_erase_sector_invalid_number_error = "Неверный номер стираемого сектора!";
    public string bluetooth_updater_read_data_max_size_error = "Неверный номер стираемого сектора!";
    public string bluetooth_updater_read_data_no_data_error = "Нет данных для чтения!";
    public string bluetooth_updater_write_data_no_data_block_error = "Не указан блок данных для записи!";
    public string bluetooth_updater_write_data_max_size_error = "Выход за пределы области памяти, разрешенной для записи!";
    public string bluetooth_updater_write_data_no_data_error = "Нет данных для записи!";
  }
}
