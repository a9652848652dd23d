/*
 * Drives the FormulaDownloader scale classes against a SicsScale on a loopback port. Device
 * settings are written and queried back, the version is read, and a calibration runs through its
 * prompts. A second class checks FormulaInfo's checksummed line framing, its culture-independent
 * command text and the saved weight unit. xUnit builds and disposes a ScaleTests instance for each
 * test, so each test gets its own scale and IoTcp.
 */
using System;
using System.Threading;
using FormulaDownloader.Formula;
using GarvaNor;
using ScaleStandIn;
using Xunit;

namespace FormulaDownloader.Tests
{
    public class ScaleTests : IDisposable
    {
        private readonly SicsScale _scale = new SicsScale();
        private readonly IoTcp _io;

        public ScaleTests()
        {
            // Port 0 lets the system choose a port, and the client then connects to the port the
            // scale reports.
            _scale.Start("127.0.0.1", 0);
            _io = new IoTcp("127.0.0.1", _scale.Port);
            _io.Open();
        }

        public void Dispose()
        {
            _io.Close();
            _scale.Stop();
        }

        [Fact]
        public void SetupIsWrittenAndReadBack()
        {
            var setup = new Scale.ScaleSetup();
            setup.WriteSetting(_io, "M01", 2, 2000);
            setup.WriteSetting(_io, "M03", 1, 2000);

            // A new ScaleSetup reads the values back, so they must come from the device and not
            // from state kept by the writer.
            var fresh = new Scale.ScaleSetup();
            Assert.Equal(2, fresh.QuerySetting(_io, "M01", 2000));
            Assert.Equal(1, fresh.QuerySetting(_io, "M03", 2000));
            _scale.Version = "2.31.7";
            Assert.Equal("2.31.7", fresh.QueryVersion(_io, 2000));

            // A malformed setting name draws an error reply. QuerySetting reports it as an
            // Exception whose message contains ES.
            var ex = Assert.Throws<Exception>(() => fresh.QuerySetting(_io, "M01 x", 2000));
            Assert.Contains("ES", ex.Message);
        }

        [Fact]
        public void CalibrationPromptsUnloadThenLoadAndEnds()
        {
            var calib = new Scale.ScaleCalibration();
            // Approval stays false until the scale's flag is set, so the same call flips from
            // false to true.
            Assert.False(calib.CheckApproval(_io, 2000));
            _scale.Approved = true;
            Assert.True(calib.CheckApproval(_io, 2000));

            _scale.Load = 100;
            calib.SendCalibWeight(_io, Weight.Parse("4000.0", "g"), 2000);
            calib.StartCalib(_io, 2000);
            var prompts = new System.Collections.Generic.List<string>();
            // The callback acts as the operator. It parses each quoted prompt weight and puts that
            // load on the scale, which moves the calibration on.
            calib.WaitCalibResult(_io, s =>
            {
                prompts.Add(s);
                Weight w = Weight.Parse(s.Trim('"'));
                _scale.Load = w.Value;
            });
            // The expected order is the zero prompt first, then the weight given to
            // SendCalibWeight.
            Assert.Equal(new[] { "\"0.00 g\"", "\"4000.0 g\"" }, prompts);
        }

        [Fact]
        public void CalibrationAbortFails()
        {
            var calib = new Scale.ScaleCalibration();
            _scale.Load = 5;
            calib.StartCalib(_io, 2000);
            // Writing C from the prompt callback cuts the calibration short, and WaitCalibResult
            // must then throw.
            Assert.Throws<Exception>(() => calib.WaitCalibResult(_io, s => _io.WriteLine("C")));
        }
    }

    public class FormulaInfoTests
    {
        [Fact]
        public void CheckSumFramesAndVerifies()
        {
            // GetBytesWithCheckSum appends a space, a two-hex-digit checksum and CRLF to the text.
            Assert.Equal("A 61\r\n", System.Text.Encoding.ASCII.GetString(FormulaInfo.GetBytesWithCheckSum("A", System.Text.Encoding.ASCII)));
            // A frame built by SicsScale.Frame must verify. A wrong checksum, or a line with none,
            // fails.
            Assert.True(FormulaInfo.VerifyCheckSum(SicsScale.Frame("RFFORM 3 0 \"C1\" \"N\" 1.5 0"), System.Text.Encoding.ASCII));
            Assert.False(FormulaInfo.VerifyCheckSum("RFFORM A 00", System.Text.Encoding.ASCII));
            Assert.False(FormulaInfo.VerifyCheckSum("ES", System.Text.Encoding.ASCII));
        }

        [Fact]
        public void DeviceLineKeepsADecimalPointInAnyCulture()
        {
            var culture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = new System.Globalization.CultureInfo("de-DE");
            try
            {
                // Under de-DE, 1.5 must still print with a point, so the device line does not
                // follow the thread culture.
                Assert.Equal("\"\" \"\" 1.5 0", new FormulaInfo { Volume = 1.5 }.ToCmdContent);
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = culture;
            }
        }

        [Fact]
        public void WeightUnitIsKeptAndPersisted()
        {
            var formula = new FormulaInfo();
            // Setting ounce on and gram off switches WeightUnit from g to oz.
            formula.IsWeightUnitOunce = false;
            Assert.Equal(FormulaInfo.Unit.g, formula.WeightUnit);
            formula.IsWeightUnitOunce = true;
            formula.IsWeightUnitGram = false;
            Assert.Equal(FormulaInfo.Unit.oz, formula.WeightUnit);

            string path = System.IO.Path.GetTempFileName();
            formula.Save(path);
            // The unit is saved by its enum name inside a WeightUnit element.
            Assert.Contains("<WeightUnit>oz</WeightUnit>", System.IO.File.ReadAllText(path));
            System.IO.File.Delete(path);
        }
    }
}
