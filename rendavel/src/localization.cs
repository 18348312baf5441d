/*
 * Supplies the user-interface strings as one shared instance, loaded lazily from an XML file whose
 * path comes from the locale_file_name application setting. Each field's initializer is the
 * fallback text. Load replaces the shared instance, and Save writes any given instance to the same
 * path.
 */
using System.IO;
using System.Xml.Serialization;

namespace rendavel
{
	public class localization
	{
		/// <summary>
		/// Deserialization builds the object first and then sets the elements it finds, so any
		/// string missing from the XML keeps this default value.
		/// </summary>
		public string main_form_caption = "Obroria BLE updater";
		public string main_form_menu_file = "Файл";
		public string main_form_menu_exit = "Выход";
		public string main_form_menu_service = "Сервис";
		public string main_form_menu_settings = "Настройки...";
        
		public string main_form_text0 = "Внимание!";
		public string main_form_text1 = "Не рекомендуется прерывать процесс программирования!";
		public string main_form_text2 = "Для программирования используются сигналы DTR и RTS выбранного последовательного порта. Убедитесь, что сигнал DTR подключен к выводу RESET, а сигнал RTS к выводу BOOT модуля.";

		public string main_form_start_button = "Пуск";
		public string main_form_stop_button = "Стоп";

		public string main_form_no_config_file_error = "Не указан файл с настройками!";
		public string main_form_no_uart_baubrate_error = "Не указана скорость последовательного порта!";

		public string main_form_error = "Ошибка!";
		public string main_form_result = "Результат работы!";

		public string main_form_firmware_update_complete_success = "Обновление успешно завершено!";
		public string main_form_break_by_user_error = "Выполнение прервано пользователем!";

		public string settings_form_caption = "Настройки";
		public string settings_form_uart_group = "Последовательный порт:";
		public string settings_form_uart_name = "Имя:";
		public string settings_form_uart_baudrate = "Скорость:";
		public string settings_form_config_file_group = "Файл с настройками для обновления:";
		public string settings_form_config_file_button = "Выбрать";
		public string settings_form_config_save_button = "Сохранить";
		public string settings_form_config_cancel_button = "Отмена";

		private localization() {}

		#region singleton

		private static localization self = null;

		/// <summary>
		/// The first call runs Load; later calls return the same object until Load is called again.
		/// </summary>
		public static localization Instance()
		{
			if (self == null)
				Load();

			return self;
		}

		#endregion singleton

		#region serialize/deserialize

		/// <summary>
		/// Calling this again swaps in a new object, so references taken earlier from Instance keep
		/// the old strings. Any read or parse error leaves the built-in defaults.
		/// </summary>
		public static void Load()
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(localization));
				using (StreamReader sr = new StreamReader(Properties.Settings.Default.locale_file_name))
					self = (localization)xs.Deserialize(sr);
			}
			catch { self = new localization(); }
		}

		/// <summary>
		/// Overwrites the locale file with the given instance; errors are swallowed, so the caller
		/// never learns of a failed write.
		/// </summary>
		public static void Save(localization link)
		{
			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(localization));
				using (StreamWriter sw = new StreamWriter(Properties.Settings.Default.locale_file_name))
					xs.Serialize(sw, link);
			}
			catch { }
		}

		#endregion serialize/deserialize
	}
}
