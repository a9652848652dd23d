/*
 * Describes an object as semicolon-separated Name=value pairs of its public properties.
 */
using System.Linq;
using System.Text;

namespace GarvaNor
{
    public class ObjectHelper
    {
        /// <summary>
        /// 物件轉成字串描述
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        public static string ToDesc<T>(T obj)
        {
            StringBuilder sb = new StringBuilder();
            // typeof(T) is the static type at the call site, so an object passed as its base type
            // shows only the base type's properties.
            foreach (var pi in typeof(T).GetProperties())
            {
                if (sb.Length > 0)
                {
                    sb.Append(";");
                }
                // Values appear as their ToString text, and a null value appears as nothing:
                // "X=1;Y=" when Y is null.
                sb.Append(string.Format("{0}={1}", pi.Name, pi.GetValue(obj, null) ?? ""));
            }
            return sb.ToString();
        }
    }
}
