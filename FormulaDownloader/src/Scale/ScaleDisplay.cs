/*
 * Profile object holding a SicsCommon instance and an icon path. The instance is created with the
 * object, so Sics is not null until it is reassigned. XmlIgnore keeps the icon path out of XML
 * serialization.
 */
using System.Xml.Serialization;

using GarvaNor;

namespace FormulaDownloader.Scale
{
    public class ScaleDisplay : ProfileBase
    {
        private AppStatus AppStat
        {
            get
            {
                return AppStatus.AppStat;
            }
        }

        private UserSettings Settings
        {
            get
            {
                return AppStat.Settings;
            }
        }

        public SicsCommon Sics { get; set; } = new SicsCommon();

        [XmlIgnore]
        public string IconImageName
        {
            get
            {
                return "Images/remote_display.png";
            }
        }
    }
}
