/*
 * Polls a tracking device over a USB serial adapter. The port path is found by matching a name
 * fragment under /dev/serial/by-id and opened at 19200 baud, 8N1, with ASCII text. The code then
 * writes a "#STATUS" command in an endless loop, once per second. Each reply is read up to its
 * first newline, echoed raw, then split on semicolons into a Rastreamento record whose short
 * summary is printed. A parse failure only prints its message and the loop goes on, while any
 * other exception ends the loop and the finally block closes the port if it is still open.
 */
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using RJCP.IO.Ports;

namespace MonitorApp
{

    class Program
    {
        static async Task Main(string[] args)
        {
            // Fragment matched against the full paths of the entries in the by-id directory; the
            // first entry containing it wins.
            string PortaRastreador = "usb_Prolific_Tech";
            // Null when no entry matches; that value is passed unchanged to the port constructor
            // below.
            string PortaSerial = FindSerialPortByName(PortaRastreador);

            // The using block disposes the stream after the finally block has had its chance to
            // close it.
            using (SerialPortStream serialPort = new SerialPortStream(PortaSerial, 19200, 8, Parity.None, StopBits.One))
            {
                serialPort.Encoding = Encoding.ASCII;
                // Timeouts are in milliseconds; the read helper turns a TimeoutException into a
                // null reply.
                serialPort.ReadTimeout = 300;
                serialPort.WriteTimeout = 300;

                try
                {
                    serialPort.Open();
                    Console.WriteLine("Porta serial aberta no modo 'free-running'.");

                    // Runs until an exception escapes the inner parse guard, such as an error from
                    // Write; there is no other exit.
                    while (true)
                    {
                        // === Comando #STATUS ===
                        string statusCommand = "#STATUS\n";
                        // The trailing newline is part of the command text sent to the device.
                        serialPort.Write(statusCommand);
                        Console.WriteLine("Comando enviado: " + statusCommand.Trim());

                        // Null after a read timeout, or empty if only whitespace came back; either
                        // one makes the parse below throw, and that is printed rather than ending
                        // the loop.
                        string response = await ReadFromSerialAsync(serialPort);
                        Console.WriteLine(response);
                        try
                        {
                            // Printing the record calls its ToString override, so only the serial,
                            // tracker time and position appear.
                            Console.WriteLine(Rastreamento.InterpretarString(response));
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine(ex.Message);
                        }

                        // Aguarda antes da próxima leitura (1 segundo, por exemplo)
                        await Task.Delay(1000);
                    }
                }
                catch (Exception ex)
                {
                    // Reached when the port fails to open or a write or read error escapes the
                    // loop; the message is printed and Main returns after the finally block.
                    Console.WriteLine($"Erro: {ex.Message}");
                }
                finally
                {
                    // Checked because Open may have thrown before the port was ever opened.
                    if (serialPort.IsOpen)
                    {
                        serialPort.Close();
                        Console.WriteLine("Porta serial fechada.");
                    }
                }
            }
        }

        /// <summary>
        /// Reads until the reply's line ends. Returns null on read timeout, otherwise the text
        /// trimmed of surrounding whitespace, possibly empty.
        /// </summary>
        private static async Task<string?> ReadFromSerialAsync(SerialPortStream serialPort)
        {
            // Chunks are appended until the accumulated text holds a newline, so a reply split
            // across several reads is joined into one string.
            StringBuilder responseBuilder = new StringBuilder();
            byte[] buffer = new byte[1024];

            try
            {
                // Lê o que chegar no buffer da porta até o fim da linha da resposta
                do
                {
                    // Returns whatever bytes are ready, up to 1024; decoding each chunk on its own
                    // keeps characters whole because ASCII uses one byte per character.
                    int bytesRead = await serialPort.ReadAsync(buffer, 0, buffer.Length);
                    responseBuilder.Append(Encoding.ASCII.GetString(buffer, 0, bytesRead));
                } while (!responseBuilder.ToString().Contains('\n'));
            }
            catch (TimeoutException)
            {
                // Se estourar o ReadTimeout, retornamos null.
                return null;
            }

            // Bytes that arrived after the newline in the same chunk stay in the result; Trim
            // removes only whitespace at both ends, including the newline itself.
            return responseBuilder.ToString().Trim();
        }

        /// <summary>
        /// Returns the full path of the first matching file in enumeration order, or null if none
        /// matches; GetFiles throws if the directory does not exist, and since Main calls this
        /// before its try block, that exception leaves Main.
        /// </summary>
        public static string FindSerialPortByName(string deviceName)
        {
            // Diretório onde os dispositivos USB-serial são listados por ID
            string byIdDir = "/dev/serial/by-id/";

            // Lista todos os arquivos neste diretório
            foreach (var file in System.IO.Directory.GetFiles(byIdDir))
            {
                // The match is a case-sensitive substring test over the whole path, directory part
                // included.
                if (file.Contains(deviceName))
                {
                    // GetFullPath only normalizes the path string; it does not resolve the
                    // symlinks that by-id entries usually are.
                    return System.IO.Path.GetFullPath(file);
                }
            }

            return null;
        }
        /// <summary>
        /// Holds one parsed status reply; the array properties start with 6, 10 and 6 elements, and
        /// InterpretarString replaces them with arrays of the same sizes.
        /// </summary>
        public class Rastreamento
        {
            public string SerialRastreador { get; set; }
            public DateTime DataHoraRastreador { get; set; }
            public DateTime DataHoraGPS { get; set; }
            public double Latitude { get; set; }
            public double Longitude { get; set; }
            public bool GPSValido { get; set; }
            public int Velocidade { get; set; }
            public int Angulo { get; set; }
            public int Altitude { get; set; }
            public int Hodometro { get; set; }
            public bool IgnicaoLigada { get; set; }
            public bool BloqueioAtivo { get; set; }
            public string NumeroIButton { get; set; }
            public int RPM { get; set; }
            public int[] Horimetros { get; set; } = new int[6];
            public int HorimetroSensorPulsos1 { get; set; }
            public int HorimetroSensorPulsos2 { get; set; }
            public int CercaEletronica { get; set; }
            public double[] Temperaturas { get; set; } = new double[10];
            public int AlertaVelocidade { get; set; }
            public int TempoAlertaVelocidade { get; set; }
            public int ContagemMotorOcioso { get; set; }
            public int TempoMotorOcioso { get; set; }
            public bool VelocidadeMaximaDentroCerca { get; set; }
            public bool VelocidadeMaximaDentroMicroCerca { get; set; }
            public bool ConexaoGPRSAtivada { get; set; }
            public bool ServidorRemotoRespondendo { get; set; }
            public int BetoneiraStatus { get; set; }
            public bool JammerDetectado { get; set; }
            public bool BateriaExternaRemovida { get; set; }
            public int[] SensoresStatus { get; set; } = new int[6];
            public int VelocidadeMaxCerca { get; set; }
            public int VelocidadeMaxMicroCerca { get; set; }

            /// <summary>
            /// Maps fields by position, so it expects at least 52 semicolon-separated fields,
            /// indexes 0 to 51. Extra fields are ignored, and fewer fields, or any field in the
            /// wrong format, make it throw. Flags are true only for the exact text "1". Doubles are
            /// parsed with the invariant culture, so "-23.55" reads as -23.55 in any locale, while
            /// int.Parse uses the current culture. For example, a first field "ID#42" yields
            /// SerialRastreador "42", the text between the first and second '#'.
            /// </summary>
            public static Rastreamento InterpretarString(string dados)
            {
                // Split keeps empty entries, so ";;" still advances the positions, and an empty
                // numeric field fails its Parse call.
                string[] campos = dados.Split(';');

                // Both timestamps must match dd-MM-yyyy HH:mm:ss exactly, with the day first and a
                // 24-hour clock; ParseExact rejects any other layout.
                return new Rastreamento
                {
                    SerialRastreador = campos[0].Split('#')[1],
                    DataHoraRastreador = DateTime.ParseExact(campos[1], "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                    DataHoraGPS = DateTime.ParseExact(campos[2], "dd-MM-yyyy HH:mm:ss", CultureInfo.InvariantCulture),
                    Latitude = double.Parse(campos[3], CultureInfo.InvariantCulture),
                    Longitude = double.Parse(campos[4], CultureInfo.InvariantCulture),
                    GPSValido = campos[5] == "1",
                    Velocidade = int.Parse(campos[6]),
                    Angulo = int.Parse(campos[7]),
                    Altitude = int.Parse(campos[8]),
                    Hodometro = int.Parse(campos[9]),
                    IgnicaoLigada = campos[10] == "1",
                    BloqueioAtivo = campos[11] == "1",
                    NumeroIButton = campos[12],
                    RPM = int.Parse(campos[13]),
                    Horimetros = new int[] { int.Parse(campos[14]), int.Parse(campos[15]), int.Parse(campos[16]), int.Parse(campos[17]), int.Parse(campos[18]), int.Parse(campos[19]) },
                    HorimetroSensorPulsos1 = int.Parse(campos[20]),
                    HorimetroSensorPulsos2 = int.Parse(campos[21]),
                    CercaEletronica = int.Parse(campos[22]),
                    Temperaturas = new double[]
                    {
                    double.Parse(campos[23], CultureInfo.InvariantCulture),
                    double.Parse(campos[24], CultureInfo.InvariantCulture),
                    double.Parse(campos[25], CultureInfo.InvariantCulture),
                    double.Parse(campos[26], CultureInfo.InvariantCulture),
                    double.Parse(campos[27], CultureInfo.InvariantCulture),
                    double.Parse(campos[28], CultureInfo.InvariantCulture),
                    double.Parse(campos[29], CultureInfo.InvariantCulture),
                    double.Parse(campos[30], CultureInfo.InvariantCulture),
                    double.Parse(campos[31], CultureInfo.InvariantCulture),
                    double.Parse(campos[32], CultureInfo.InvariantCulture)
                    },
                    AlertaVelocidade = int.Parse(campos[33]),
                    TempoAlertaVelocidade = int.Parse(campos[34]),
                    ContagemMotorOcioso = int.Parse(campos[35]),
                    TempoMotorOcioso = int.Parse(campos[36]),
                    VelocidadeMaximaDentroCerca = campos[37] == "1",
                    VelocidadeMaximaDentroMicroCerca = campos[38] == "1",
                    ConexaoGPRSAtivada = campos[39] == "1",
                    ServidorRemotoRespondendo = campos[40] == "1",
                    BetoneiraStatus = int.Parse(campos[41]),
                    JammerDetectado = campos[42] == "1",
                    BateriaExternaRemovida = campos[43] == "1",
                    SensoresStatus = new int[] { int.Parse(campos[44]), int.Parse(campos[45]), int.Parse(campos[46]), int.Parse(campos[47]), int.Parse(campos[48]), int.Parse(campos[49]) },
                    VelocidadeMaxCerca = int.Parse(campos[50]),
                    VelocidadeMaxMicroCerca = int.Parse(campos[51]),
                };
            }

            /// <summary>
            /// Latitude and longitude are formatted with the current culture here, unlike the
            /// invariant culture used to parse them.
            /// </summary>
            public override string ToString()
            {
                return $"{SerialRastreador} - {DataHoraRastreador:dd-MM-yyyy HH:mm:ss} - {Latitude}, {Longitude}";
            }
        }
    }
}
