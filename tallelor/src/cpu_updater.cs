/*
 * Loads a firmware image and writes it into the device's flash through its serial bootloader, then
 * reads it back to check it. A constructor opens the port, pulses reset and sizes the progress
 * steps, and the caller then calls Process in a loop. Process runs the private step method for the
 * current state, and each step sets the next state: boot mode, sync, Get, erase, one write per
 * block with a progress step after each, one read per block, the comparison, leaving boot mode,
 * end. The steps share the port, the timers, the response buffer and current_command. Dispose
 * closes the port and the log.
 */
using tallelor.usart_bootloader.commands;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Threading;

namespace tallelor
{
    /// <summary>
    /// Serial bootloader state machine. The caller calls Process repeatedly while IsWorking is
    /// true; each call runs at most one step and throws on fatal errors.
    /// </summary>
    class cpu_updater : IDisposable
    {
        private enum WorkState
        {
            begin = 0,
            send_synchronization_code,
            read_synchronization_response,
            wait_before_get,
            send_get_command,
            read_get_response,
            send_erase_memory_command,
            send_write_memory_command,
            increment_progress_after_write,
            send_read_memory_command,
            read_read_memory_response,
            check_firmware,
            send_go_command,
            end
        }


        /// <summary>
        /// 100 sync bytes with a 10 ms wait each give at least about one second of sync attempts
        /// before the synchronization error.
        /// </summary>
        private const int SynchronizationMaxNumber = 100;
        private const int SynchronizationTimeout_ms = 10;
        private const int ReadTimeout_ms = 1000;
        private const int EraseTimeout_ms = 10000;
        private const int SignalDelay_ms = 50;
        private const int WaitBeforeGetTimeout_ms = 100;
        private const int MaxErrorNumber = 10;
        /// <summary>
        /// Blocks are written and read at this base plus the byte count so far. Example: the second
        /// 256-byte block goes to 0x08000100.
        /// </summary>
        private const UInt32 FlashMemoryStartAddress = 0x08000000;

        private WorkState state = WorkState.begin;
        private byte[] firmware;
        private SerialPort port;
        /// <summary>
        /// Write restarts read_timer on every send, so the ACK and response timeouts run from the
        /// last write.
        /// </summary>
        private timer read_timer = new timer(ReadTimeout_ms);
        private timer synchronization_timer = new timer(SynchronizationTimeout_ms);
        /// <summary>
        /// wait_timer serves two waits: the sync response, and the read-memory reply, for which
        /// SendReadMemoryCommand starts it with ReadTimeout_ms.
        /// </summary>
        private timer wait_timer = new timer(SynchronizationTimeout_ms);
        private timer wait_before_get_timer = new timer(WaitBeforeGetTimeout_ms);
        /// <summary>
        /// This is not reset when a failed Get restarts from begin, so every attempt shares one
        /// budget of 100 sync sends.
        /// </summary>
        private int synchronization_counter = 0;
        /// <summary>
        /// Holds the response bytes gathered over several Process calls. WriteCommand empties it
        /// before each reply is read.
        /// </summary>
        private List<byte> buffer = new List<byte>();
        private usart_bootloader_command current_command;
        private bool is_extended_erase_supported = false;
        /// <summary>
        /// write_size counts padded bytes and read_size counts real bytes, so after the last padded
        /// block write_size can be larger than firmware.Length.
        /// </summary>
        private int write_size = 0;
        private int read_size = 0;
        private int current_read_size = 0;
        private List<byte> firmware_from_device = new List<byte>();
        private log_file logging_file;
        private double progress = 0;
        private double progress_step = 0;
        /// <summary>
        /// This counts only failed Get commands. Other step failures are not retried.
        /// </summary>
        private int error_number = 0;

        /// <summary>
        /// This turns true at the end of Init and false only in End. An exception does not clear
        /// it.
        /// </summary>
        public bool IsWorking { get; private set; }
        /// <summary>
        /// Whole percent, rounded up from the running progress sum.
        /// </summary>
        public int Progress { get; private set; }

        /// <summary>
        /// An error from File.ReadAllBytes, such as a missing file, reaches the caller before any
        /// port is opened.
        /// </summary>
        public cpu_updater(string serial_port_name, int serial_port_baudrate, string firmware_file_name)
        {
            if (String.IsNullOrEmpty(firmware_file_name) == true)
            {
                throw new Exception(localization.Instance().cpu_updater_no_firmware_file_name_error);
            }

            firmware = File.ReadAllBytes(firmware_file_name);
            Init(serial_port_name, serial_port_baudrate);
        }

        /// <summary>
        /// The array is stored by reference, so changes the caller makes to it later change what is
        /// written and compared.
        /// </summary>
        public cpu_updater(string serial_port_name, int serial_port_baudrate, byte[] firmware)
        {
            if (firmware == null)
            {
                throw new Exception(localization.Instance().cpu_updater_no_firmware_error);
            }

            this.firmware = firmware;
            Init(serial_port_name, serial_port_baudrate);
        }

        /// <summary>
        /// Validates the port settings, opens the port, sets the control lines, pulses reset with
        /// the boot pin released, works out the progress step size, and opens the log. Only then
        /// does IsWorking become true.
        /// </summary>
        private void Init(string serial_port_name, int serial_port_baudrate)
        {
            if (String.IsNullOrEmpty(serial_port_name) == true)
            {
                throw new Exception(localization.Instance().no_serial_port_name_error);
            }

            if (serial_port_baudrate <= 0)
            {
                throw new Exception(localization.Instance().invalid_baudrate_error);
            }

            // The bootloader protocol uses 8 data bits with even parity, which is why Parity.Even
            // is set here.
            port = new SerialPort(serial_port_name, serial_port_baudrate, Parity.Even);
            port.Open();
            // Bytes already waiting in either direction are discarded, so the first sync ACK comes
            // from this session.
            port.DiscardInBuffer();
            port.DiscardOutBuffer();
            port.Handshake = Handshake.None;

            // RTS drives the boot pin inverted and DTR drives reset inverted, as noted beside
            // them; SetBootMode(true) therefore clears RTS.
            port.RtsEnable = true;      //boot (0 - boot mode)
            port.DtrEnable = false;      //reset (1 - boot mode)
            // With RTS still true the boot pin is not in boot mode, so this reset restarts the
            // device normally. Begin later enters boot mode.
            Reset();

            // Each 256-byte block counts once for writing and once for reading back, plus three
            // steps for sync, get and erase. Example: 1000 bytes gives 4 blocks, 4*2+3 = 11 steps,
            // about 9.09% each.
            int total_packet_number = firmware.Length / usart_bootloader_command_write_memory.MaxDataSize;
            // This is a ceiling division. Example: 1000 / 256 = 3 with remainder 232, so 4 blocks.
            if ((firmware.Length % usart_bootloader_command_write_memory.MaxDataSize) != 0)
            {
                total_packet_number++;
            }
            total_packet_number *= 2;
            total_packet_number += 3;       // sync + get + erase
            // An empty image gives 0 blocks and 3 steps, so each step is about 33.3%.
            progress_step = 100.0 / total_packet_number;

            IsWorking = true;

            // The log file sits in a "log" folder relative to the working directory and is named
            // after the port, so each port has its own log.
            logging_file = new log_file(@"log\" + serial_port_name + "_cpu_updater.log", true, true);
            WriteLog("starting...");
        }

        /// <summary>
        /// Each resource is freed in its own try block, so a failure closing the port still lets
        /// the log be disposed. All errors here are dropped.
        /// </summary>
        public void Dispose()
        {
            try
            {
                port.Dispose();
            }
            catch
            {
            }

            try
            {
                logging_file.Dispose();
            }
            catch
            {
            }
        }

        private void IncrementProgress()
        {
            progress += progress_step;
            // Rounding up lets Progress reach 100 even with floating-point error in the sum.
            Progress = (int)Math.Ceiling(progress);
        }

        /// <summary>
        /// Logging failures are dropped so they never stop an update.
        /// </summary>
        private void WriteLog(string str)
        {
            try
            {
                logging_file.Write(str, true);
            }
            catch
            {
            }
        }

        private void Write(byte[] data, int timeout_ms = ReadTimeout_ms)
        {
            port.Write(data, 0, data.Length);
            read_timer.Start(timeout_ms);
            WriteLog("write: " + BitConverter.ToString(data).Replace('-', ' '));
        }

        /// <summary>
        /// Returns null when nothing is waiting. read_number 0 or less takes all waiting bytes,
        /// otherwise at most read_number. Example: 5 waiting and read_number 1 reads 1.
        /// </summary>
        private byte[] Read(int read_number = 0)
        {
            byte[] data = null;
            int bytes = port.BytesToRead;
            if (bytes > 0)
            {
                int read_bytes = (read_number <= 0) ? bytes : ((read_number < bytes) ? read_number : bytes);
                data = new byte[read_bytes];
                port.Read(data, 0, read_bytes);
                WriteLog("read: " + BitConverter.ToString(data).Replace('-', ' '));
            }

            return data;
        }

        /// <summary>
        /// Blocks until one byte arrives or read_timer, restarted by the last Write, expires. Any
        /// byte but ACK fails.
        /// </summary>
        private void WaitAck()
        {
            // Polls every millisecond instead of using the port's own read timeout.
            while((port.BytesToRead <= 0) && (read_timer.IsTimeout() == false))
            {
                Thread.Sleep(1);
            }

            if (read_timer.IsTimeout() == true)
            {
                WriteLog("Error! No response!");
                throw new Exception(localization.Instance().no_response_error);
            }

            // Only one byte is taken and checked. Any further bytes stay in the port for the next
            // read.
            byte[] data = Read(1);
            if (data.Contains(usart_bootloader_command.NACK) == true)
            {
                WriteLog("Error! NACK found!");
                throw new Exception(localization.Instance().cpu_updater_nack_error);
            }
            else if (data.Contains(usart_bootloader_command.ACK) == false)
            {
                WriteLog("Error! No ACK found (" + data[0].ToString("X2") + ")!");
                throw new Exception(localization.Instance().cpu_updater_ack_not_found_error);
            }
            WriteLog("ACK");
        }

        /// <summary>
        /// The ACK of each data block is awaited for timeout_ms: the erase passes EraseTimeout_ms,
        /// since the bootloader answers only when the erase is done.
        /// </summary>
        private void WriteCommand(usart_bootloader_command command, int timeout_ms = ReadTimeout_ms)
        {
            // Kept so that ReadGetResponse can hand the collected reply to this command's parser.
            current_command = command;
            // The command code's ACK always uses ReadTimeout_ms. Only the data blocks use
            // timeout_ms.
            Write(command.command_raw);
            WaitAck();
            foreach (byte[] data_raw in command.data_raw)
            {
                Write(data_raw, timeout_ms);
                WaitAck();
            }
            // Any bytes left from the ACK exchange are dropped so that response parsing starts
            // from an empty buffer.
            buffer.Clear();
        }

        /// <summary>
        /// Pulses the reset line for about 150 ms in total: 50 ms settle, 50 ms with DtrEnable
        /// true, and 50 ms after release.
        /// </summary>
        private void Reset()
        {
            WriteLog("reseting...");
            Thread.Sleep(SignalDelay_ms);

            port.DtrEnable = true;
            WriteLog("reset=0");
            Thread.Sleep(SignalDelay_ms);

            port.DtrEnable = false;
            WriteLog("reset=1");
            Thread.Sleep(SignalDelay_ms);
        }

        /// <summary>
        /// The boot line is set before the reset pulse so the device samples it as it restarts.
        /// With the reset this takes about 250 ms.
        /// </summary>
        private void SetBootMode(bool enable)
        {
            Thread.Sleep(SignalDelay_ms);
            port.RtsEnable = !enable;    //boot (0 - boot mode)
            WriteLog("boot=" + (enable ? "1" : "0"));
            Thread.Sleep(SignalDelay_ms);

            Reset();
        }

        /// <summary>
        /// Each call handles one state and returns. Waiting steps such as sync, Get response and
        /// read memory return at once when nothing has arrived yet, so the caller's loop sets the
        /// polling rate.
        /// </summary>
        public void Process()
        {
            try
            {
                switch (state)
                {
                    case WorkState.begin:
                        {
                            Begin();
                            break;
                        }

                    case WorkState.send_synchronization_code:
                        {
                            SendSynchronizationCode();
                            break;
                        }

                    case WorkState.read_synchronization_response:
                        {
                            ReadSynchronizationResponse();
                            break;
                        }

                    case WorkState.wait_before_get:
                        {
                            WaitBeforeGet();
                            break;
                        }

                    case WorkState.send_get_command:
                        {
                            SendGetCommand();
                            break;
                        }

                    case WorkState.read_get_response:
                        {
                            ReadGetResponse();
                            break;
                        }

                    case WorkState.send_erase_memory_command:
                        {
                            SendEraseMemoryCommand();
                            break;
                        }

                    case WorkState.send_write_memory_command:
                        {
                            SendWriteMemoryCommand();
                            break;
                        }

                    case WorkState.increment_progress_after_write:
                        {
                            IncrementProgressAfterWrite();
                            break;
                        }

                    case WorkState.send_read_memory_command:
                        {
                            SendReadMemoryCommand();
                            break;
                        }

                    case WorkState.read_read_memory_response:
                        {
                            ReadReadMemoryResponse();
                            break;
                        }

                    case WorkState.check_firmware:
                        {
                            CheckFirmware();
                            break;
                        }

                    case WorkState.send_go_command:
                        {
                            SendGoCommand();
                            break;
                        }

                    case WorkState.end:
                        {
                            End();
                            break;
                        }
                }
            }
            catch(Exception ex)
            {
                WriteLog("error: " + ex.Message);
                // The message gets a "CPU: " prefix and the first exception is kept as the inner
                // exception.
                throw new Exception("CPU: " + ex.Message, ex);
            }
        }

        private void Begin()
        {
            WriteLog("going to boot mode...");
            SetBootMode(true);

            // Bytes the device sent during the boot-mode reset are dropped before syncing starts.
            port.DiscardInBuffer();

            WriteLog("synchronizing (sending Start codes)...");
            state = WorkState.send_synchronization_code;
        }

        private void SendSynchronizationCode()
        {
            // Sends up to 100 sync bytes, each followed by a 10 ms wait for an ACK, before giving
            // up.
            if (synchronization_counter++ < SynchronizationMaxNumber)
            {
                // One Start byte per attempt. Write also restarts read_timer, but this state
                // machine uses wait_timer for the sync wait.
                Write(new byte[] { usart_bootloader_command.Start });
                wait_timer.Start();
                state = WorkState.read_synchronization_response;
            }
            else
            {
                WriteLog("Error! Synchronization timeout!");
                throw new Exception(localization.Instance().cpu_updater_synchronization_error);
            }
        }

        private void ReadSynchronizationResponse()
        {
            // Reads everything waiting, so an ACK among other bytes still counts.
            byte[] data = Read();

            // Data without an ACK neither advances the state nor resends; the loop then waits
            // until read_timer expires.
            if ((data != null) && (data.Length > 0))
            {
                if (data.Contains(usart_bootloader_command.ACK) == true)
                {
                    IncrementProgress();
                    WriteLog("synchronization done...");
                    state = WorkState.wait_before_get;
                    wait_before_get_timer.Start();
                }
            }
            else if (wait_timer.IsTimeout() == true)
            {
                state = WorkState.send_synchronization_code;
            }
        }

        /// <summary>
        /// Waits WaitBeforeGetTimeout_ms after sync before the Get command is sent.
        /// </summary>
        private void WaitBeforeGet()
        {
            if (wait_before_get_timer.IsTimeout() == true)
            {
                state = WorkState.send_get_command;
            }
        }

        private void SendGetCommand()
        {
            WriteLog("sending Get command...");
            try
            {
                WriteCommand(new usart_bootloader_command_get());
                state = WorkState.read_get_response;
            }
            catch(Exception)
            {
                // A failed Get restarts the whole sequence from boot mode, and its progress, up
                // to 10 times in total, before the error is passed on.
                if (++error_number < MaxErrorNumber)
                {
                    // Only the running sum is cleared. Progress keeps its old value until the next
                    // IncrementProgress, and the sync count is not reset.
                    progress = 0;
                    state = WorkState.begin;
                    // Blocks the caller's thread for 100 ms before the next attempt goes back to
                    // boot mode.
                    Thread.Sleep(WaitBeforeGetTimeout_ms);
                }
                else
                {
                    throw;
                }
            }
        }

        private void ReadGetResponse()
        {
            // Response bytes can arrive over several calls, so they are collected until the
            // command's parser recognises a full reply.
            buffer.AddRange(Read() ?? new byte[0]);
            // The whole buffer is parsed again on each call, and any result that is not a Get
            // response is treated as incomplete.
            object response = current_command.ParseDataResponse(buffer.ToArray());
            if (response is usart_bootloader_command_get.response)
            {
                usart_bootloader_command_get.response get_response = response as usart_bootloader_command_get.response;
                // Extended erase in the Get command list is used instead of the plain erase command.
                is_extended_erase_supported = get_response.supported_commands.Contains(usart_bootloader_command_extended_erase_memory.CommandCode);
                WriteLog("bootloader version: " + get_response.version.ToString() + "." + get_response.sub_version.ToString());
                WriteLog("supported commands: " + BitConverter.ToString(get_response.supported_commands).Replace('-', ' '));
                IncrementProgress();
                state = WorkState.send_erase_memory_command;
            }
            // The timeout counts only while no whole reply has been parsed.
            else if (read_timer.IsTimeout() == true)
            {
                WriteLog("Error! Read Get response timeout!");
                throw new Exception(localization.Instance().cpu_updater_get_response_not_found_error);
            }
        }

        private void SendEraseMemoryCommand()
        {
            WriteLog("erasing...");
            if (is_extended_erase_supported == true)
            {
                // The choice depends on is_extended_erase_supported, which ReadGetResponse sets.
                // The null argument goes to the command class unchanged.
                WriteCommand(new usart_bootloader_command_extended_erase_memory(null), EraseTimeout_ms);
            }
            else
            {
                WriteCommand(new usart_bootloader_command_erase_memory(null), EraseTimeout_ms);
            }
            // A failed erase throws from WriteCommand before this, so the erase step is counted
            // only after its ACK.
            IncrementProgress();

            WriteLog("writing firmware...");
            state = WorkState.send_write_memory_command;
        }

        /// <summary>
        /// Example with 1000 bytes: blocks start at offsets 0, 256, 512 and 768. The last one has
        /// 232 bytes, and 232 % 4 = 0, so no padding is added.
        /// </summary>
        private void SendWriteMemoryCommand()
        {
            if (write_size < firmware.Length)
            {
                int packet_size = ((firmware.Length - write_size) >= usart_bootloader_command_write_memory.MaxDataSize) ? usart_bootloader_command_write_memory.MaxDataSize : (firmware.Length - write_size);
                List<byte> packet_raw = new List<byte>(firmware.Skip(write_size).Take(packet_size));

                // Pads the last block with 0xFF to a multiple of 4 bytes. Example: 6 bytes left
                // gives 2 pad bytes. write_size then passes firmware.Length, and the loop ends.
                int padding_size = (4 - (packet_size % 4)) % 4;
                for (int i = 0; i < padding_size; i++)
                {
                    packet_raw.Add(0xFF);
                }
                packet_size += padding_size;
                
                // The address is the flash base plus the padded bytes sent so far. The ACKs come
                // back inside WriteCommand, so one Process call sends the whole block.
                WriteCommand(new usart_bootloader_command_write_memory(FlashMemoryStartAddress + (uint)write_size, packet_raw.ToArray()));
                write_size += packet_size;

                // Progress is added in its own state after each block, so a caller polling between
                // Process calls sees it rise block by block.
                state = WorkState.increment_progress_after_write;
            }
            else
            {
                state = WorkState.send_read_memory_command;
            }
        }

        private void IncrementProgressAfterWrite()
        {
            IncrementProgress();
            state = WorkState.send_write_memory_command;
        }

        private void SendReadMemoryCommand()
        {
            if (read_size < firmware.Length)
            {
                // Reads back only the real length without padding, so the readback can be compared
                // byte for byte with the firmware.
                current_read_size = ((firmware.Length - read_size) >= usart_bootloader_command_read_memory.MaxDataSize) ? usart_bootloader_command_read_memory.MaxDataSize : (firmware.Length - read_size);

                // Each read request is at most usart_bootloader_command_read_memory.MaxDataSize
                // bytes, taken at the same base address as the writes.
                WriteCommand(new usart_bootloader_command_read_memory(FlashMemoryStartAddress + (uint)read_size, current_read_size));
                // The reply wait starts after WriteCommand has emptied the buffer, so only bytes
                // after the command's ACK count toward current_read_size.
                wait_timer.Start(ReadTimeout_ms);
                read_size += current_read_size;

                state = WorkState.read_read_memory_response;
            }
            else
            {
                state = WorkState.check_firmware;
            }
        }

        private void ReadReadMemoryResponse()
        {
            buffer.AddRange(Read() ?? new byte[0]);

            // The whole buffer is appended, so a reply longer than current_read_size would make
            // the total too large, which the size check in CheckFirmware catches.
            if (buffer.Count >= current_read_size)
            {
                // buffer is not cleared here. The next WriteCommand empties it before the next
                // reply.
                firmware_from_device.AddRange(buffer);
                IncrementProgress();
                // Returning to the send state either reads the next block or, once read_size
                // reaches firmware.Length, moves on to the comparison.
                state = WorkState.send_read_memory_command;
            }
            else if (wait_timer.IsTimeout())
            {
                WriteLog("Error! Read memory timeout!");
                throw new Exception(localization.Instance().cpu_updater_read_timeout_error);
            }
        }

        private void CheckFirmware()
        {
            // A size mismatch, for example from a reply longer than requested, fails before any
            // bytes are compared.
            if (firmware.Length != firmware_from_device.Count)
            {
                WriteLog("Error! Wrong firmware size!");
                throw new Exception(localization.Instance().cpu_updater_check_firmware_size_error);
            }
            bool is_error = false;
            // Stops at the first byte that differs. Which byte it was is not reported.
            for (int i = 0; i < firmware.Length; i++)
            {
                if (firmware[i] != firmware_from_device[i])
                {
                    is_error = true;
                    break;
                }
            }
            if (is_error == true)
            {
                WriteLog("Error! Wrong firmware is not equal!");
                throw new Exception(localization.Instance().cpu_updater_check_firmware_error);
            }

            // After the check passes, the boot pin is released and the device reset so it starts
            // from flash. The state then jumps to end, and the Go state is never reached from
            // here.
            SetBootMode(false);
            state = WorkState.end;
        }

        private void SendGoCommand()
        {
            WriteLog("running firmware...");
            // Tells the bootloader to jump to the flash base address and then ends without waiting
            // for a response.
            WriteCommand(new usart_bootloader_command_go(FlashMemoryStartAddress));
            state = WorkState.end;
        }

        private void End()
        {
            // Process then keeps calling End, which does nothing more, so the caller's loop must
            // stop on IsWorking.
            IsWorking = false;
        }
    }
}
