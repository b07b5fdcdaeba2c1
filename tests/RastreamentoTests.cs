/*
 * Tests Program.Rastreamento.InterpretarString, which turns a semicolon-separated #STATUS reply
 * into typed fields. Reply builds the input and is shared with MonitorTests. One test checks every
 * parsed group and ToString on a full reply. The other checks the exception thrown for a short
 * reply, a null reply and a reply with a misordered date.
 */
using System;
using System.Globalization;
using System.Linq;
using Xunit;

namespace MonitorApp.Tests
{
    public class RastreamentoTests
    {
        /// <summary>
        /// A 52-field #STATUS reply whose field i holds i, but for the serial, the dates, the
        /// coordinates and the ignition flag.
        /// </summary>
        internal static string Reply(string serial, string latitude, string longitude)
        {
            // Because field i holds i, each asserted number gives its field index. For example,
            // Horimetros 14 to 19 come from fields 14 to 19.
            string[] campos = Enumerable.Range(0, 52).Select(i => i.ToString()).ToArray();
            campos[0] = "#" + serial;
            campos[1] = "13-12-2026 15:30:00";
            campos[2] = "13-12-2026 15:29:58";
            campos[3] = latitude;
            campos[4] = longitude;
            campos[10] = "1";
            return string.Join(";", campos);
        }

        [Fact]
        public void InterpretarStringFillsEachGroupOfAFullReply()
        {
            // Invariant culture makes "-23.5505" parse with a decimal point.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;

            var rastreamento = Program.Rastreamento.InterpretarString(Reply("861234567890123", "-23.5505", "-46.6333"));

            Assert.Equal("861234567890123", rastreamento.SerialRastreador);
            Assert.Equal(new DateTime(2026, 12, 13, 15, 30, 0), rastreamento.DataHoraRastreador);
            Assert.Equal(new DateTime(2026, 12, 13, 15, 29, 58), rastreamento.DataHoraGPS);
            Assert.Equal(-23.5505, rastreamento.Latitude);
            Assert.Equal(-46.6333, rastreamento.Longitude);
            Assert.True(rastreamento.IgnicaoLigada);
            // Fields 14 to 19, 23 to 32 and 44 to 49 fill these arrays, and field 51 fills
            // VelocidadeMaxMicroCerca.
            Assert.Equal(new[] { 14, 15, 16, 17, 18, 19 }, rastreamento.Horimetros);
            Assert.Equal(new double[] { 23, 24, 25, 26, 27, 28, 29, 30, 31, 32 }, rastreamento.Temperaturas);
            Assert.Equal(new[] { 44, 45, 46, 47, 48, 49 }, rastreamento.SensoresStatus);
            Assert.Equal(51, rastreamento.VelocidadeMaxMicroCerca);
            Assert.Equal("861234567890123 - 13-12-2026 15:30:00 - -23.5505, -46.6333", rastreamento.ToString());
        }

        [Fact]
        public void InterpretarStringThrowsOnShortNullAndBadDateReplies()
        {
            string reply = Reply("861234567890123", "-23.5505", "-46.6333");

            // Cutting at the last ';' leaves 51 fields, so reading field 51 goes out of range.
            Assert.Throws<IndexOutOfRangeException>(() => Program.Rastreamento.InterpretarString(reply.Substring(0, reply.LastIndexOf(';'))));
            Assert.Throws<NullReferenceException>(() => Program.Rastreamento.InterpretarString(null));
            // Reordering the date to year-month-day must fail, so the parser accepts only the
            // day-month-year form.
            Assert.Throws<FormatException>(() => Program.Rastreamento.InterpretarString(reply.Replace("13-12-2026 15:30:00", "2026-12-13 15:30:00")));
        }
    }
}
