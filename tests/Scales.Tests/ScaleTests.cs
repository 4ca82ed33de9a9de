/*
 * Tests CAS_scale and Check with xunit. Each serial test starts the python script scale.py on a
 * fresh temporary path, and the script replies in a chosen mode with the given id, status, weight
 * and unit. The test then uses that path as the port. Detection tests check the returned mode, or
 * 3 when the id differs or the reply is too short. Reading tests call Detect_Scale, OpenPort,
 * GetDataFromScale and ClosePort in that order. The Check_All tests pass split reply pieces in
 * directly.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Scales;
using Xunit;

namespace Scales.Tests
{
    public class ScaleTests
    {
        private static string TempPort()
        {
            // A Guid in "N" form is 32 hex digits without dashes, so each call gives a path that
            // no other test uses.
            return Path.Combine(Path.GetTempPath(), "scale-" + Guid.NewGuid().ToString("N"));
        }

        // Runs the test against stubs/scale.py on a fresh temp path, and ends the stand-in by its id.
        private static void WithScale(int mode, int id, string status, string weight, string unit, Action<string> test)
        {
            string path = TempPort();
            string dir = AppContext.BaseDirectory;
            // Walks up from the test binary's directory to the first ancestor that holds
            // stubs/scale.py, so the script is found whatever the build output depth.
            while (!File.Exists(Path.Combine(dir, "stubs", "scale.py")))
                dir = Path.GetDirectoryName(dir);
            // The script takes its arguments in this order: path, mode, id, status, weight, unit.
            Process scale = Process.Start("python3", new[] { Path.Combine(dir, "stubs", "scale.py"),
                path, mode.ToString(), id.ToString(), status, weight, unit });
            try
            {
                // Polls up to 100 times at 50 ms, about 5 seconds, for the script to create the
                // path; the test runs even if the path never appears.
                for (int i = 0; i < 100 && !File.Exists(path); i++)
                    Thread.Sleep(50);
                test(path);
            }
            finally
            {
                // Killing the process and waiting for it to exit before the delete means the
                // process no longer holds the path when it is removed.
                scale.Kill();
                scale.WaitForExit();
                File.Delete(path);
            }
        }

        [Theory]
        [InlineData(0)]
        [InlineData(1)]
        [InlineData(2)]
        public void Detect_Scale_finds_the_mode_the_scale_answers_in(int mode)
        {
            WithScale(mode, 7, "ST", "12.50", "kg", path =>
            {
                // The scale id 7 matches the id asked for, so detection should return the mode the
                // script was started with.
                Assert.Equal(mode, new CAS_scale().Detect_Scale(path, 9600, 7));
            });
        }

        [Fact]
        public void Detect_Scale_gives_3_when_the_scale_has_another_id()
        {
            WithScale(2, 7, "ST", "12.50", "kg", path =>
            {
                // The script answers as id 7 in mode 2, but detection asks for id 8, so no mode
                // matches and 3 is expected.
                Assert.Equal(3, new CAS_scale().Detect_Scale(path, 9600, 8));
            });
        }

        [Fact]
        public void Detect_Scale_throws_when_the_port_cannot_be_opened()
        {
            // The fresh path is never created, so opening it fails. Assert.Throws requires exactly
            // Exception, and the message must contain the port-open error text.
            Exception ex = Assert.Throws<Exception>(() => new CAS_scale().Detect_Scale(TempPort(), 9600, 7));
            Assert.Contains("Ошибка при открытии порта", ex.Message);
        }

        [Fact]
        public void GetDataFromScale_reads_the_weighing_after_Detect_Scale()
        {
            WithScale(1, 7, "ST", "12.50", "kg", path =>
            {
                CAS_scale cas = new CAS_scale();
                // The mode from detection is passed to GetDataFromScale, with the port opened
                // before the read and closed after it, the same order Program uses.
                byte mode = cas.Detect_Scale(path, 9600, 7);
                cas.OpenPort();
                bool data_ok = cas.GetDataFromScale(mode, out DATA.out_data data, out string output);
                cas.ClosePort();

                Assert.True(data_ok);
                Assert.Equal(DATA.Status.St, data.status);
                Assert.Equal(DATA.Unit.Kg, data.unit);
                Assert.Equal(12.5f, data.weight);
                // output is the raw reply: "ST,GS," then " 12.50", " kg" and CR LF, 17 characters
                // in all.
                Assert.Equal("ST,GS, 12.50 kg\r\n", output);
            });
        }

        [Fact]
        public void A_reply_of_12_characters_or_fewer_is_not_parsed()
        {
            WithScale(1, 7, "ST", "1", "g", path =>
            {
                CAS_scale cas = new CAS_scale();
                // Weight "1" and unit "g" give "ST,GS, 1 g\r\n", which is 12 characters. Detection
                // rejects it with 3, and GetDataFromScale returns false but still hands back the
                // raw reply.
                Assert.Equal(3, cas.Detect_Scale(path, 9600, 7));
                cas.OpenPort();
                Assert.False(cas.GetDataFromScale((byte)1, out DATA.out_data data, out string output));
                cas.ClosePort();
                Assert.Equal("ST,GS, 1 g\r\n", output);
            });
        }

        /// <summary>
        /// In each case the weight piece ends with the unit's first letter and the unit piece
        /// starts with the weight's last characters, as in " 4.75 o" and "5 oz\r\n". Check_All must
        /// still give the listed status, unit and signed weight.
        /// </summary>
        [Theory]
        [InlineData("US,GS,", " 1.5 ", ".5 g\r\n", DATA.Status.Un, DATA.Unit.g, 1.5f)]
        [InlineData("OL,GS,", " 4.75 o", "5 oz\r\n", DATA.Status.Over, DATA.Unit.oz, 4.75f)]
        [InlineData("ST,GS,", " -3.20 f", "0 ft\r\n", DATA.Status.St, DATA.Unit.ft, -3.2f)]
        public void Check_All_reads_status_unit_and_weight(string status, string weight, string unit,
            DATA.Status status_out, DATA.Unit unit_out, float weight_out)
        {
            Assert.True(new Check().Check_All(status, weight, unit, out DATA.out_data data));
            Assert.Equal(status_out, data.status);
            Assert.Equal(unit_out, data.unit);
            Assert.Equal(weight_out, data.weight);
        }

        [Fact]
        public void Check_All_rejects_a_weight_that_cannot_be_parsed()
        {
            // "1.2.5" has two decimal points, so the weight cannot be parsed and Check_All returns
            // false.
            Assert.False(new Check().Check_All("ST,GS,", " 1.2.5 k", "5 kg\r\n", out DATA.out_data data));
        }

        [Fact]
        public void Check_All_reads_a_decimal_point_or_comma_whatever_the_culture()
        {
            // Under en-US the comma is a group separator, so reading " 12,50" as 12.5 shows that
            // Check_All does not depend on the current culture's decimal sign.
            CultureInfo.CurrentCulture = new CultureInfo("en-US");
            new Check().Check_All("ST,GS,", " 12.50 k", "0 kg\r\n", out DATA.out_data point);
            new Check().Check_All("ST,GS,", " 12,50 k", "0 kg\r\n", out DATA.out_data comma);
            Assert.Equal(12.5f, point.weight);
            Assert.Equal(12.5f, comma.weight);
        }
    }
}
