using System;

namespace tallelor
{
  /// <summary>
  /// Обновление ПО в Bluetooth модуле.
  /// </summary>
  public class ble_updater_manager : IDisposable
  {
    // Обязательные поля.
    string serial_port_name;
    int serial_port_baudrate;
    string cpu_firmware_file_name;
    byte[] cpu_firmware;
    string cpu_translator_firmware_file_name;
    byte[] cpu_translator_firmware;

    // Опциональные поля.
    string bluetooth_firmware_file_name;
    byte[] bluetooth_firmware;
    
    /// <summary>
    /// Обновление ПО в Bluetooth модуле.
    /// </summary>
    /// <param name="serial_port_name">Имя последовательного порта в формате "COM<номер>".</param>
    /// <param name="serial_port_baudrate">Скорость работы последовательного порта. Значение по умолчанию 57600.</param>
    /// <param name="cpu_firmware_file_name">Имя файла с ПО для CPU чипа, который является основным для Bluetooth модуля.</param>
    /// <param name="cpu_translator_firmware_file_name">Имя файла с ПО для CPU чипа, который является транслятором команд, поступающих по первичному последовательному порту в Bluetootth чип.</param>
    /// <param name="bluetooth_firmware_file_name">Имя файла с ПО для Bluetooth чипа.</param>
    /// <returns>Нет.</returns>
    /// <exception cref="System.Exception">Не указано имя последовательного порта.</exception>
    /// <exception cref="System.Exception">Неверное значение скорости последовательного порта.</exception>
    /// <exception cref="System.Exception">Не указано имя файла с ПО для CPU чипа.</exception>
    /// <exception cref="System.Exception">Не указано имя файла с ПО для CPU чипа, который является транслятором команд, поступающих по последовательному порту в Bluetootth чип.</exception>
    /// <exception cref="System.Exception">Не указано имя файла с ПО для Bluetooth чипа.</exception>
    public ble_updater_manager(string serial_port_name, int serial_port_baudrate, string cpu_firmware_file_name, string cpu_translator_firmware_file_name = null, string bluetooth_firmware_file_name = null)
    {
      // Проверяем параметры.
      if (string.IsNullOrEmpty(serial_port_name))
        throw new Exception(localization.Instance().no_serial_port_name_error);
      // Zero or a negative rate is rejected here. Any positive value is accepted, so an
      // unsupported rate only fails later, when the updaters open the port.
      if (serial_port_baudrate <= 0)
        throw new Exception(localization.Instance().invalid_baudrate_error);
      if (string.IsNullOrEmpty(cpu_firmware_file_name))
        throw new Exception(localization.Instance().cpu_updater_no_firmware_file_name_error);
      // The translator and Bluetooth images are needed together: naming only one of the two
      // throws. Naming neither selects the CPU-only path.
      if ((string.IsNullOrEmpty(cpu_translator_firmware_file_name)) && (!string.IsNullOrEmpty(bluetooth_firmware_file_name)))
        throw new Exception(localization.Instance().cpu_updater_no_translator_firmware_file_name_error);
      if ((string.IsNullOrEmpty(bluetooth_firmware_file_name)) && (!string.IsNullOrEmpty(cpu_translator_firmware_file_name)))
        throw new Exception(localization.Instance().bluetooth_updater_no_firmware_file_name_error);
      
      // Сохраняем входные параметры.
      this.serial_port_name = serial_port_name;
      this.serial_port_baudrate = serial_port_baudrate;
      this.cpu_firmware_file_name = cpu_firmware_file_name;
      this.cpu_translator_firmware_file_name = cpu_translator_firmware_file_name;
      this.bluetooth_firmware_file_name = bluetooth_firmware_file_name;

      // As in the checks above, an empty name counts as not given: neither name selects the CPU-only path.
      is_cpu_update_only = string.IsNullOrEmpty(cpu_translator_firmware_file_name) && string.IsNullOrEmpty(bluetooth_firmware_file_name);
      
      // После этого обновление готово к работе.
      IsWorking = true;
    }

    /// <summary>
    /// Обновление ПО в Bluetooth модуле.
    /// </summary>
    /// <param name="serial_port_name">Имя последовательного порта в формате "COM<номер>".</param>
    /// <param name="serial_port_baudrate">Скорость работы последовательного порта. Значение по умолчанию 57600.</param>
    /// <param name="cpu_firmware">ПО для CPU чипа, который является основным для Bluetooth модуля.</param>
    /// <param name="cpu_translator_firmware">ПО для CPU чипа, который является транслятором команд, поступающих по первичному последовательному порту в Bluetootth чип.</param>
    /// <param name="bluetooth_firmware">ПО для Bluetooth чипа.</param>
    /// <returns>Нет.</returns>
    /// <exception cref="System.Exception">Не указано имя последовательного порта.</exception>
    /// <exception cref="System.Exception">Неверное значение скорости последовательного порта.</exception>
    /// <exception cref="System.Exception">Не задано ПО для CPU чипа.</exception>
    /// <exception cref="System.Exception">Не задано ПО для CPU чипа, который является транслятором команд, поступающих по последовательному порту в Bluetootth чип.</exception>
    /// <exception cref="System.Exception">Не задано ПО для Bluetooth чипа.</exception>
    public ble_updater_manager(string serial_port_name, int serial_port_baudrate, byte[] cpu_firmware, byte[] cpu_translator_firmware = null, byte[] bluetooth_firmware = null)
    {
      // Проверяем параметры.
      if (string.IsNullOrEmpty(serial_port_name))
        throw new Exception(localization.Instance().no_serial_port_name_error);
      if (serial_port_baudrate <= 0)
        throw new Exception(localization.Instance().invalid_baudrate_error);
      // An empty array is not rejected, only null.
      if (cpu_firmware == null)
        throw new Exception(localization.Instance().cpu_updater_no_firmware_error);
      // The same pairing rule as the file-name constructor: the translator and Bluetooth images
      // are both given or both null.
      if ((cpu_translator_firmware == null) && (bluetooth_firmware != null))
        throw new Exception(localization.Instance().cpu_updater_no_translator_firmware_error);
      if ((bluetooth_firmware == null) && (cpu_translator_firmware != null))
        throw new Exception(localization.Instance().bluetooth_updater_no_firmware_error);
      
      // Сохраняем входные параметры.
      this.serial_port_name = serial_port_name;
      this.serial_port_baudrate = serial_port_baudrate;
      this.cpu_firmware = cpu_firmware;
      this.cpu_translator_firmware = cpu_translator_firmware;
      this.bluetooth_firmware = bluetooth_firmware;

      is_cpu_update_only = (cpu_translator_firmware == null) && (bluetooth_firmware == null);
      
      // После этого обновление готово к работе.
      IsWorking = true;
    }
    
    /// <summary>
    /// Each updater is released in its own try, so a failure in one does not stop the others.
    /// Fields the state machine has already set to null are skipped.
    /// </summary>
    public void Dispose()
    {
      try
      {
        if (cpu_updater_to != null)
          cpu_updater_to.Dispose();
      }
      catch {}

      try
      {
        if (cpu_updater_to_translator != null)
          cpu_updater_to_translator.Dispose();
      }
      catch {}

      try
      {
        if (bluetooth_updater_to != null)
          bluetooth_updater_to.Dispose();
      }
      catch {}
    }
    
    /// <summary>
    /// Признак того, что обновление работает.
    /// </summary>
    public bool IsWorking { get; private set; }

    /// <summary>
    /// Прогресс обновления в процентах.
    /// </summary>
    public int Progress { get; private set; }
    
    // Алгоритм работы.
    private enum WorkState
    {
      /// <summary>
      /// The order of these states is the flashing order: translator CPU, then the Bluetooth chip,
      /// then the main CPU. The CPU-only path goes from begin straight to cpu_updater.
      /// </summary>
      begin,
      cpu_updater_to_translator,
      bluetooth_updater,
      cpu_updater,
      end,
    }
    private WorkState state = WorkState.begin;
    
    // Обновление по указанному порту до IsWorking = false.
    public void Process()
    {
      // Each call does one step of the current sub-updater. The caller must keep calling Process
      // until IsWorking becomes false.
      switch (state)
      {
        case WorkState.begin:             Begin(); break;
        
        case WorkState.cpu_updater_to_translator: CpuUpdaterToTranslator(); break;
        case WorkState.bluetooth_updater: BluetoothUpdater(); break;
        case WorkState.cpu_updater:       CpuUpdater(); break;
        
        case WorkState.end:       
          Progress = 100;
          IsWorking = false;
          break;
      }
    }
    
    // Обновлятели.
    cpu_updater cpu_updater_to = null;
    cpu_updater cpu_updater_to_translator = null;
    bluetooth_updater bluetooth_updater_to = null;
    
    // Признак того, что только обновляется чип BGM.
    bool is_cpu_update_only;
    
    // Методы для начала обновления.
    private void Begin()
    {
      // A byte array, when given, is used in place of the file name. Each constructor fills only
      // one of the two, so the other is null.
      if (is_cpu_update_only)
      {
        if (cpu_firmware != null)
          cpu_updater_to = new cpu_updater(serial_port_name, serial_port_baudrate, cpu_firmware);
        else
          cpu_updater_to = new cpu_updater(serial_port_name, serial_port_baudrate, cpu_firmware_file_name);

        state = WorkState.cpu_updater;
      }
      else
      {
        if (cpu_translator_firmware != null)
          cpu_updater_to_translator = new cpu_updater(serial_port_name, serial_port_baudrate, cpu_translator_firmware);
        else
          cpu_updater_to_translator = new cpu_updater(serial_port_name, serial_port_baudrate, cpu_translator_firmware_file_name);

        state = WorkState.cpu_updater_to_translator;
      }
    }
    
    // Обновление транслятора в CPU.
    private void CpuUpdaterToTranslator()
    {
      cpu_updater_to_translator.Process();
      // The three chips split the progress into thirds. The translator covers 0..33, e.g. a
      // sub-progress of 50 gives 16.
      Progress = cpu_updater_to_translator.Progress / 3;
      if (!cpu_updater_to_translator.IsWorking)
      {
        // The port is freed here, before the Bluetooth updater is built on the same port name.
        cpu_updater_to_translator.Dispose();
        cpu_updater_to_translator = null;
        
        if (bluetooth_firmware != null)
          bluetooth_updater_to = new bluetooth_updater(serial_port_name, serial_port_baudrate, bluetooth_firmware);
        else
          bluetooth_updater_to = new bluetooth_updater(serial_port_name, serial_port_baudrate, bluetooth_firmware_file_name);
        
        state = WorkState.bluetooth_updater;
      }
    }
    
    // Обновление BLE чипа.
    private void BluetoothUpdater()
    {
      bluetooth_updater_to.Process();
      // The Bluetooth chip covers 33..66, e.g. a sub-progress of 100 gives 33 + 33 = 66.
      Progress = 33 + bluetooth_updater_to.Progress / 3;
      if (!bluetooth_updater_to.IsWorking)
      {
        // The Bluetooth updater is disposed before the CPU updater opens the same port.
        bluetooth_updater_to.Dispose();
        bluetooth_updater_to = null;
        
        if (cpu_firmware != null)
          cpu_updater_to = new cpu_updater(serial_port_name, serial_port_baudrate, cpu_firmware);
        else
          cpu_updater_to = new cpu_updater(serial_port_name, serial_port_baudrate, cpu_firmware_file_name);
        
        state = WorkState.cpu_updater;
      }
    }
    
    // Обновление CPU.
    private void CpuUpdater()
    {
      cpu_updater_to.Process();
      // Only in the CPU-only case does the CPU updater have the whole 0..100 range. Otherwise it
      // fills the last third, 66..99, and the end state sets 100.
      if (is_cpu_update_only)
        Progress = cpu_updater_to.Progress;
      else
        Progress = 66 + cpu_updater_to.Progress / 3;
      if (!cpu_updater_to.IsWorking)
      {
        // cpu_updater_to is not disposed here. It is released only by Dispose of the manager.
        state = WorkState.end;
      }
    }
  }
}
