/*
 * Reads a scale over a serial port: a request is sent, the reply is collected byte by byte until a
 * line feed, an ETX byte or a quiet gap, and is then cut into status, weight and unit text for
 * Check.Check_All. Detect_Scale stores port, baud rate and ID, then tries modes 0, 1 and 2 in
 * turn, each up to five times, opening and closing the port around every read. It returns the
 * first mode that gives valid data, or 3 if none does. GetDataFromScale reads with the stored ID
 * but does not open the port, so OpenPort must be called first.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Threading;
using System.Linq.Expressions;

namespace Scales
{
    public class CAS_scale
    {
        private string port_name;
        private int baud_rate;
        private byte scale_id;
        /// <summary>
        /// One SerialPort serves every call; its port name and baud rate are set only in
        /// Detect_Scale.
        /// </summary>
        private SerialPort PORT = new SerialPort();
        /// <summary>
        /// Counts consecutive replies of 12 characters or fewer; any longer reply resets it.
        /// </summary>
        private byte short_replies = 0;
        /// <summary>
        /// Raw text of the most recent reply, overwritten on each read and returned by
        /// GetDataFromScale.
        /// </summary>
        private string reply = "";

        /// <summary>
        /// В этом методе идет сбор, чтение и проверка данных из порта. 
        /// Режим 1: отправляются ENQ (номер 5) и DC1 (номер 17) - запрос данных;
        /// Режим 2: отправляется ID весов - запрос данных с конкретных весов под определенным номером;
        /// Исходя из того, на какую последовательность байт отвечают весы, используется один из этих двух режимов 
        /// </summary>
        /// <param name="mode">Режим сбора данных</param>
        /// <param name="ID_CI">ID весов</param>
        /// <param name="out_put">Выходная структура данных</param>
        /// <returns>true - если данные собраны и правильны, false - данные не были собраны, или не проверены.</returns>
        private bool ReadData_FromPort(byte mode, byte ID_CI, out DATA.out_data out_put)
        {
            bool data_ok = false;
            out_put.unit = DATA.Unit.Unknown;
            out_put.weight = 0;
            out_put.status = DATA.Status.Unknown;

            byte[] ASCII_enq = { 5 }, ASCII_dc1 = { 0x11 }, byte_ID = { ID_CI };
            int num_bytes = 0;
            Check check = new Check();
            string received = "", weight_str = "", Status = "", Unit = "";
            long last_time;

            // Mode 0 matches neither branch, so it sends nothing and only listens for data the
            // scale sends unprompted.
            if (mode == 1)
            {
                PORT.Write(ASCII_enq, 0, 1);
                Thread.Sleep(100);
                PORT.Write(ASCII_dc1, 0, 1);
                Thread.Sleep(100);
            }
            if (mode == 2)
            {
                PORT.Write(byte_ID, 0, 1);
                Thread.Sleep(50);
            }
            // The quiet-gap timer starts after the request is written and restarts on every
            // received byte.
            last_time = DateTime.Now.Ticks;

            while (true)
            {
                if (PORT.BytesToRead > 0)
                {
                    byte c = (byte)PORT.ReadByte();
                    received += (char)c;
                    last_time = DateTime.Now.Ticks;
                    num_bytes++;
                }
                else
                {
                    // 640000 ticks of 100 ns each is 64 ms with no new byte, which ends the read.
                    if (DateTime.Now.Ticks - last_time >= 640000)
                        break;
                }

                // At least two bytes are needed before a line feed (10) or ETX (3) counts as the
                // end of the reply.
                if (num_bytes > 1)
                {
                    if (received[num_bytes - 1] == 10 || received[num_bytes - 1] == 3)
                    {
                        break;
                    }
                }
            }

            reply = received;

            if (received.Length > 12)
            {
                // Status is the first six characters and Unit the last six, so a 16-character
                // reply gives characters 0–5 and 10–15.
                Status = received.Remove(6);
                Unit = received.Remove(0, received.Length - 6);

                // The weight runs from the first space or minus sign to the end, minus the last
                // three characters; with neither character present it stays empty and Weight_Check
                // reads it as 0.
                foreach (char c in received)
                {
                    if (c == ' ' || c == '-')
                    {
                        weight_str = received.Remove(0, received.IndexOf(c));
                        weight_str = weight_str.Remove(weight_str.Length - 3);
                        break;
                    }
                }

                data_ok = check.Check_All(Status, weight_str, Unit, out out_put);
                short_replies = 0;
            }
            else
            {
                // A short reply always returns false; the counter only wraps back to 0 after 51
                // short replies in a row.
                short_replies++;
                if (short_replies > 50)
                {
                    data_ok = false;
                    short_replies = 0;
                }
                
            }//else

            return data_ok;
        }
        #region READ DATA
        private bool ReadPort(byte mode, byte ID_CI)
        {
            bool data_ok = false;
            try
            {
                OpenPort();
                DATA.out_data out_data = new DATA.out_data();
                data_ok = ReadData_FromPort(mode, ID_CI, out out_data);

            }
            catch (Exception MyEx)
            {
                // The finally block still closes the port when the read throws.
                throw new Exception("ReadPort: " + MyEx.Message, MyEx);
            }
            finally
            {
                ClosePort();
            }
            return data_ok;
        }
        public byte Detect_Scale(string Port, int BaudRate, byte CI_ID)
        {
            byte mode = 0;
            
            port_name = Port;
            baud_rate = BaudRate;
            scale_id = CI_ID;

            try
            {
                PORT.ReadTimeout = 100;
                PORT.BaudRate = BaudRate;
                PORT.PortName = Port;
                
                // When no mode succeeds the loop leaves mode at 3, which the caller receives.
                for (mode = 0; mode < 3; mode++)
                {
                    if (SelectMode(mode, CI_ID))
                        break;
                }
               
            }
            catch (Exception MyEx)
            {
                throw new Exception("Detect_Scale :" + MyEx.Message, MyEx);
            }

            return mode;
        }
        private bool SelectMode(byte mode, byte CI_ID)
        {
            bool data_ok = false;
            try
            {
                for (int a = 0; a < 5; a++)
                {
                    if (ReadPort(mode, CI_ID))
                    {
                        data_ok = true;
                        break;
                    }
                }
            }
            catch (Exception MyEx)
            {
                throw new Exception("Select_Mode: " + MyEx.Message, MyEx);
            }
            return data_ok;
        }
        public void OpenPort()
        {
            try
            {
                PORT.Open();
            }
            catch (Exception MyEx)
            {
                throw new Exception("Ошибка при открытии порта: " + MyEx.Message, MyEx);
            }
        }
        public void ClosePort()
        {
            try
            {
                PORT.Close();
            }
            catch (Exception MyEx)
            {
                throw new Exception("Ошибка при закрытии порта: ", MyEx);
            }
        }
        /// <summary>
        /// The mode argument must be a boxed byte; unboxing any other boxed type, such as an int,
        /// throws InvalidCastException.
        /// </summary>
        public bool GetDataFromScale(object mode, out DATA.out_data data_all, out string output)
        {
            bool data_ok = false;
            output = "";
            data_all.unit = DATA.Unit.Unknown;
            data_all.weight = 0;
            data_all.status = DATA.Status.Unknown;

            try
            {
                data_ok = ReadData_FromPort((byte)mode, scale_id, out data_all);
                output = reply;

            }
            catch (Exception MyEx)
            {
                throw new Exception(MyEx.Message + "\r\n" + output, MyEx);
            }

            return data_ok;
        }
        #endregion
    }
}
