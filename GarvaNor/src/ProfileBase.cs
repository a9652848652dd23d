using System;
using System.IO;
using System.Reflection;
using System.Xml.Serialization;

namespace GarvaNor
{
    /// <summary>
    /// Base of settings and libraries persisted as XML; properties marked XmlIgnore are derived
    /// and neither stored nor copied.
    /// </summary>
    [Serializable]
    public class ProfileBase : NotifyPropertyChanged
    {
        public void Save(string filePathName)
        {
            using (var fs = new FileStream(filePathName, FileMode.Create, FileAccess.Write))
            {
                new XmlSerializer(GetType()).Serialize(fs, this);
            }
        }

        /// <summary>
        /// A missing file gives a new default object; a file that cannot be read throws.
        /// </summary>
        public static T Load<T>(string filePathName) where T : new()
        {
            if (!File.Exists(filePathName))
            {
                return new T();
            }
            using (var fs = File.OpenRead(filePathName))
            {
                return (T)new XmlSerializer(typeof(T)).Deserialize(fs);
            }
        }

        public static T DeepCopy<T>(T src)
        {
            if (src == null)
            {
                return src;
            }
            var ser = new XmlSerializer(src.GetType());
            using (var ms = new MemoryStream())
            {
                ser.Serialize(ms, src);
                ms.Position = 0;
                return (T)ser.Deserialize(ms);
            }
        }

        public void DeepCopyFrom(ProfileBase src)
        {
            MemberWiseCopyFrom(DeepCopy(src));
        }

        /// <summary>
        /// Assigns every public read/write property that is not XmlIgnore, through its setter.
        /// </summary>
        public void MemberWiseCopyFrom(ProfileBase src)
        {
            foreach (var p in GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance))
            {
                if (p.CanRead && p.CanWrite && p.GetSetMethod() != null && p.GetIndexParameters().Length == 0
                    && !Attribute.IsDefined(p, typeof(XmlIgnoreAttribute)))
                {
                    p.SetValue(this, p.GetValue(src, null), null);
                }
            }
        }

        public static int SecToMs(int sec)
        {
            return sec * 1000;
        }
    }
}
