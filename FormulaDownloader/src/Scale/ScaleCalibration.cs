/*
 * Drives a scale calibration over a line-based SICS connection. Each method sends a command with
 * WriteReadMeaningfulLine, parses the reply with SicsResponseInfo, and throws an Exception holding
 * the raw reply when the answer is not the expected one. The methods use the connection passed to
 * them, not the Connection property.
 */
using GarvaNor;
using System;
using System.Xml.Serialization;

namespace FormulaDownloader.Scale {
    public class ScaleCalibration : ProfileBase {

        private AppStatus AppStat { get { return AppStatus.AppStat; } }
        private UserSettings Settings { get { return AppStat.Settings; } }

        public IoBase Connection { get; set; }

        public void SendCalibWeight(IoBase conn, Weight weight, int timeout) {
            // For a weight with ValueString "100" and UnitString "g", this sends "M19 100 g".
            string command = "M19 " + weight.ValueString + " " + weight.UnitString;

            string reply = conn.WriteReadMeaningfulLine(command, new[] { "M19", "ES" }, timeout);
            var rsp = SicsResponseInfo.TryParseSicsResponse(reply);
            // An unparseable reply yields null, so both null-conditional comparisons fail and the
            // method throws.
            if(rsp?.Command != "M19" || rsp?.Action != SicsResponseInfo.EAction.RES) {
                throw new Exception(reply);
            }

        }

        public bool CheckApproval(IoBase conn, int timeout) {
            string command = "REFOIML";

            string reply = conn.WriteReadMeaningfulLine(command, new[] { command, "ES" }, timeout);
            var rsp = SicsResponseInfo.TryParseSicsResponse(reply);
            if(rsp?.Action == SicsResponseInfo.EAction.RES) {
                int state;
                if(int.TryParse(rsp.GetParamOrDefault(0), out state)) {
                    // Any nonzero first parameter counts as approved. A missing or non-numeric
                    // parameter throws below.
                    return state != 0;
                } else {
                    throw new Exception("Broken line " + reply);
                }
            } else {
                throw new Exception("Unknow line " + reply);
            }
        }

        public void StartCalib(IoBase conn, int timeout) {
            string command = "C 1";

            string reply = conn.WriteReadMeaningfulLine(command, new[] { command, "ES" }, timeout);
            var rsp = SicsResponseInfo.TryParseSicsResponse(reply);
            // The third part of the reply must be the begin marker. Anything else, including an
            // unparseable reply, throws.
            if(rsp == null || rsp.GetPartOrDefault(2) != rsp.MarkBegin) {
                throw new Exception(reply);
            }
        }

        public delegate void CalibInfoDG(string info);

        public void WaitCalibResult(IoBase conn, CalibInfoDG onInfo) {
            var sendLines = new[] { "C 1" };
            // If the connection drops, the loop ends and the method returns without an exception.
            while(conn.Connected) {
                // A null command only reads, using a -1 timeout and listening for "C 1" lines.
                string wireInfo = conn.WriteReadMeaningfulLine(null, sendLines, -1);
                var rsp = SicsResponseInfo.TryParseSicsResponse(wireInfo);
                if(rsp.GetPartOrDefault(2) == rsp.MarkACK) {
                    return; // Calibration finished successfully.
                } else if(rsp.GetPartOrDefault(2) == rsp.MarkFailed) {
                    throw new Exception(wireInfo);
                } else {
                    if(onInfo != null) {
                        // Status lines that are neither success nor failure go to the optional
                        // callback.
                        onInfo(rsp.GetPartOrDefault(2));
                    }
                }
            }
        }

        [XmlIgnore]
        public string IconImageName { get { return @"Images/scale_calib.png"; } }

    }
}
