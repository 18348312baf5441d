/*
 * Holds the firmware file names and serial baud rate for one update, read from and written to an
 * XML file.
 */
using System.IO;
using System.Xml.Serialization;

namespace rendavel
{
	public class ble_config
	{
		public string cpu_firmware_file_name;
		public string bluetooth_firmware_file_name;
		public string cpu_translator_firmware_file_name;
		public int baudrate;

		private ble_config() { }

		#region serialize/deserialize

		public void Save(string file_name)
		{
			XmlSerializer xs = new XmlSerializer(typeof(ble_config));
			using (StreamWriter sw = new StreamWriter(file_name))
				xs.Serialize(sw, this);
		}

		/// <summary>
		/// Any failure to open or parse the file yields a fresh instance, so the string fields are
		/// null and baudrate is 0.
		/// </summary>
		public static ble_config Load(string file_name)
		{
			ble_config tmp = null;

			try
			{
				XmlSerializer xs = new XmlSerializer(typeof(ble_config));
				using (StreamReader sr = new StreamReader(file_name))
					tmp = (ble_config)xs.Deserialize(sr);
			}
			catch 
			{
				tmp = new ble_config(); 
			}

			return tmp;
		}

		#endregion serialize/deserialize
	}
}
