using System.IO.Ports;

namespace T_Boot
{
    class Uart
    {
        public SerialPort Usart = new SerialPort();
        public CommonLib.FIFO FiFo = new CommonLib.FIFO();

        public bool UartInit(string port_name, int baud_rate)
        {
            // The port is closed first because PortName cannot be changed while it is open.
            if(Usart.IsOpen)
            {
                Usart.Close();
            }
            Usart.PortName = port_name;
            Usart.BaudRate = baud_rate;
            Usart.DataReceived += new SerialDataReceivedEventHandler(UartRxEvent);
            if(!Usart.IsOpen)
            {
                try
                {
                    Usart.Open();
                }
                catch
                {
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

        /// <summary>
        /// Runs on the SerialPort event thread.
        /// </summary>
        private void UartRxEvent(object sender, SerialDataReceivedEventArgs e)
        {
            int i = 0;
            byte[] get = new byte[CommonLib.FIFOT.FIFO_SIZE];

            i = Usart.BytesToRead;
            // A backlog of FIFO_SIZE bytes or more is read and thrown away, not queued.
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
