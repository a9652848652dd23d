/*
 * Stores the user settings through ProfileBase in settings.conf under the current working
 * directory, with static shortcuts to the shared AppStatus and its current settings.
 */
using GarvaNor;
using System;

namespace Customized {
    [Serializable]
    public class UserSettings : ProfileBase {
        public static AppStatus AppStat => AppStatus.AppStat;
        public static UserSettings Settings => AppStatus.AppStat.Settings;

        public static string FilePath => ".\\";
        public static string FileName => "settings.conf";

        public void Save() {
            Save(FilePath + "\\" + FileName);
        }
        public static UserSettings Load() {
            return Load<UserSettings>(FilePath + "\\" + FileName);
        }

        public UserSettings CopyFrom(UserSettings src) {
            // Returns this so a copy can be chained, e.g. new UserSettings().CopyFrom(Settings).
            DeepCopyFrom(src);
            return this;
        }

    }
}
