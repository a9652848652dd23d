/*
 * Reports the total, free and used size in bytes of a drive, and its percentage used. It scans
 * DriveInfo.GetDrives for the drive named by the first character of the argument. A drive that is
 * not found gives 0 throughout.
 */
using System.IO;

namespace TelnoNix.GarvaNor.Helper
{
    public class DiskHelper
    {
        /// <summary>
        /// 获取磁盘空间
        /// </summary>
        /// <param name="str_HardDiskName"></param>
        /// <returns></returns>
        public static long GetHardDiskSpace(string str_HardDiskName)
        {
            long totalSize = 0;
            // Only the first character counts, so "c", "C:" and "c:\data" all become C:\; an empty
            // string makes Substring throw.
            str_HardDiskName = str_HardDiskName.Substring(0, 1) + ":\\";
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                // Names compare ignoring case, and only the matched drive is read, so other drives
                // that are not ready do not matter.
                if (string.Equals(drive.Name, str_HardDiskName, System.StringComparison.OrdinalIgnoreCase))
                {
                    totalSize = drive.TotalSize;
                }
            }

            return totalSize;
        }

        /// <summary>
        /// 获取磁盘剩余空间
        /// </summary>
        /// <param name="str_HardDiskName"></param>
        /// <returns></returns>
        public static long GetHardDiskFreeSpace(string str_HardDiskName)
        {
            long freeSpace = 0;
            str_HardDiskName = str_HardDiskName.Substring(0, 1) + ":\\";
            DriveInfo[] drives = DriveInfo.GetDrives();
            foreach (DriveInfo drive in drives)
            {
                if (string.Equals(drive.Name, str_HardDiskName, System.StringComparison.OrdinalIgnoreCase))
                {
                    // TotalFreeSpace counts all free bytes, including any that the current user's
                    // quota cannot use.
                    freeSpace = drive.TotalFreeSpace;
                }
            }

            return freeSpace;
        }

        /// <summary>
        /// 获取磁盘已使用空间
        /// </summary>
        /// <param name="str_HardDiskName"></param>
        /// <returns></returns>
        public static long GetHardDiskUseSpace(string str_HardDiskName)
        {
            // Looks the drive up twice, so the two reads are taken at slightly different moments.
            return GetHardDiskSpace(str_HardDiskName) - GetHardDiskFreeSpace(str_HardDiskName);
        }

        /// <summary>
        /// 获取磁盘使用率
        /// </summary>
        /// <param name="str_HardDiskName"></param>
        /// <returns></returns>
        public static int GetHardDiskUseRate(string str_HardDiskName)
        {
            double use = GetHardDiskUseSpace(str_HardDiskName);
            double total = GetHardDiskSpace(str_HardDiskName);
            // Truncates toward zero, e.g. 499 used of 1000 gives 49. An unmatched drive has no
            // total and gives 0.
            return total > 0 ? (int)((use / total) * 100) : 0;
        }

    }
}
