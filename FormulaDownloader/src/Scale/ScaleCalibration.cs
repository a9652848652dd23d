using GarvaNor;
using System;
using System.Xml.Serialization;

namespace FormulaDownloader.Scale {
    public class ScaleCalibration : ProfileBase {

        private AppStatus AppStat { get { return AppStatus.AppStat; } }
        private UserSettings Settings { get { return AppStat.Settings; } }

        public IoBase Connection { get; set; }

        public void SendCalibWeight(IoBase conn, Weight weight, int timeout) {
            string wireWeighString = "M19 " + weight.ValueString + " " + weight.UnitString;

            string smartReply = conn.WriteReadMeaningfulLine(wireWeighString, new[] { "M19", "ES" }, timeout);
            var smartInfo = SicsResponseInfo.TryParseSicsResponse(smartReply);
            // Null-conditional access lets an unparseable reply fall through to the exception
            // instead of a NullReferenceException.
            if(smartInfo?.Command != "M19" || smartInfo?.Action != SicsResponseInfo.EAction.RES) {
                throw new Exception(smartReply);
            }

        }

        public bool CheckApproval(IoBase conn, int timeout) {
            string wireWeighString = "REFOIML";

            string smartReply = conn.WriteReadMeaningfulLine(wireWeighString, new[] { wireWeighString, "ES" }, timeout);
            var smartInfo = SicsResponseInfo.TryParseSicsResponse(smartReply);
            if(smartInfo?.Action == SicsResponseInfo.EAction.RES) {
                int state;
                if(int.TryParse(smartInfo.GetParamOrDefault(0), out state)) {
                    // Any non-zero first parameter counts as legally approved.
                    return state != 0;
                } else {
                    throw new Exception("Broken line " + smartReply);
                }
            } else {
                throw new Exception("Unknow line " + smartReply);
            }
        }

        public void StartCalib(IoBase conn, int timeout) {
            string wireWeighString = "C 1";

            string smartReply = conn.WriteReadMeaningfulLine(wireWeighString, new[] { wireWeighString, "ES" }, timeout);
            var smartInfo = SicsResponseInfo.TryParseSicsResponse(smartReply);
            // The scale must acknowledge with the begin mark in the third part before
            // WaitCalibResult is called.
            if(smartInfo == null || smartInfo.GetPartOrDefault(2) != smartInfo.MarkBegin) {
                throw new Exception(smartReply);
            }
        }

        public delegate void CalibInfoDG(string info);

        public void WaitCalibResult(IoBase conn, CalibInfoDG onInfo) {
            var sendLines = new[] { "C 1" };
            // If the connection drops, the method returns without an exception, the same as
            // success.
            while(conn.Connected) {
                // Nothing is written here; the loop only reads lines prefixed by the "C 1" echo,
                // with timeout -1, so it blocks until the scale reports.
                string wireInfo = conn.WriteReadMeaningfulLine(null, sendLines, -1);
                var smartInfo = SicsResponseInfo.TryParseSicsResponse(wireInfo);
                // A reply whose third part is the ACK mark ends calibration successfully; the
                // failed mark aborts it; any other part is passed to onInfo as a progress message.
                if(smartInfo.GetPartOrDefault(2) == smartInfo.MarkACK) {
                    return; // Pomyślnie zakończono kalibrację
                } else if(smartInfo.GetPartOrDefault(2) == smartInfo.MarkFailed) {
                    throw new Exception(wireInfo);
                } else {
                    if(onInfo != null) {
                        onInfo(smartInfo.GetPartOrDefault(2));
                    }
                }
            }
        }

        [XmlIgnore]
        public string IconImageName { get { return @"Images/scale_calib.png"; } }

    }
}
