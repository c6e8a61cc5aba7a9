/*
 * Owns one serial port and a FIFO. The DataReceived handler moves received bytes from the port
 * into the FIFO's receive ring, or a polling thread does this under Mono. Writes go straight to
 * the port when it is open. UartInit can be called again to switch the port name or baud rate.
 */
using System;
using System.IO.Ports;
using System.Threading;

namespace T_Boot
{
    class Uart
    {
        public SerialPort Usart = new SerialPort();
        public CommonLib.FIFO FiFo = new CommonLib.FIFO();
        private Thread MonoRxThread;

        public bool UartInit(string port_name, int baud_rate)
        {
            if(Usart.IsOpen)
            {
                Usart.Close();
            }
            Usart.PortName = port_name;
            Usart.BaudRate = baud_rate;
            // Removing the handler before adding it keeps it attached once, however many times
            // UartInit runs.
            Usart.DataReceived -= new SerialDataReceivedEventHandler(UartRxEvent);
            Usart.DataReceived += new SerialDataReceivedEventHandler(UartRxEvent);
            // Mono declares DataReceived but never raises it, so there a thread looks for bytes instead.
            if ((MonoRxThread == null) && (Type.GetType("Mono.Runtime") != null))
            {
                // The MonoRxThread null check starts at most one polling thread per Uart. It is a
                // background thread, so it does not keep the process alive.
                MonoRxThread = new Thread(UartRxPoll);
                MonoRxThread.IsBackground = true;
                MonoRxThread.Start();
            }
            if(!Usart.IsOpen)
            {
                try
                {
                    Usart.Open();
                }
                catch
                {
                    // An open failure, such as a missing or busy port, leaves the port closed and
                    // reports false.
                    return false;
                }
            }
            return true;
        }
        public void UartWriteTx(byte[] dat, int cnt)
        {
            if (Usart.IsOpen)
            {
                Usart.Write(dat, 0, cnt);
            }
        }

        private void UartRxPoll()
        {
            while (true)
            {
                try
                {
                    if (Usart.IsOpen && (Usart.BytesToRead > 0))
                    {
                        UartRxEvent(Usart, null);
                    }
                }
                catch
                {
                    // UartInit closed the port between the look and the read; the next look goes on.
                }
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Runs on the SerialPort event thread, or under Mono on UartRxPoll's thread.
        /// </summary>
        private void UartRxEvent(object sender, SerialDataReceivedEventArgs e)
        {
            int i = 0;
            byte[] get = new byte[CommonLib.FIFOT.FIFO_SIZE];

            // Reads only bytes already buffered. 1024 or more are discarded in one ReadExisting
            // call, and the FIFO itself drops any bytes that overflow its free space.
            i = Usart.BytesToRead;
            if (i < CommonLib.FIFOT.FIFO_SIZE)
            {
                Usart.Read(get, 0, i);
                FiFo.FiFoWriteRx(get, i);
            }
            else
            {
                Usart.ReadExisting();
            }
        }
    }


}
