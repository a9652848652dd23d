/*
 * Maps DataTable rows to new objects of T by reflection, and turns a sequence of objects into a
 * DataTable. Each public property is paired with a column named by ColumnDescAttribute.Name, or
 * else by the property name, and a property marked Ignore takes no part. Matching is
 * case-insensitive by default, which is done by lowering both sides. Columns with no property are
 * dropped, properties with no column keep the value new T() gave them, and TrySetValue converts
 * each cell to the property type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace GarvaNor
{
    public static class DataTableExtension
    {
        public static T ToObject<T>(this DataTable dt) where T : new()
        {
            return dt.ToObject<T>(true);
        }

        public static T ToObject<T>(this DataTable dt, bool ignoreCase) where T : new()
        {
            // Single throws when the table has no row or more than one, so this suits lookups that
            // must yield exactly one row.
            return GetList<T>(dt, ignoreCase).Single();
        }

        public static T ToObject<T>(this DataRow row) where T : new()
        {
            return row.ToObject<T>(true);
        }

        public static T ToObject<T>(this DataRow row, bool ignoreCase) where T : new()
        {
            List<string> columns;
            // Column names are listed once in column order, so an index found here is also the
            // cell's index in ItemArray.
            if (ignoreCase)
                columns = row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName.ToLower()).ToList();
            else
                columns = row.Table.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
            var ps = typeof(T).GetProperties();
            T item = new T();
            foreach (var p in ps)
            {
                if (p.CanWrite)
                {
                    var key = p.Name;
                    // Only the first ColumnDescAttribute counts, and inherited ones are included
                    // in the search.
                    ColumnDescAttribute desc = p.GetCustomAttributes(typeof(ColumnDescAttribute), true).FirstOrDefault() as ColumnDescAttribute;
                    if (desc != null)
                    {
                        if (desc.Ignore)
                            continue;
                        if (!string.IsNullOrEmpty(desc.Name))
                            key = desc.Name;
                    }
                    if (ignoreCase)
                        key = key.ToLower();
                    // IndexOf finds the first match, so when lowering makes two names equal, e.g.
                    // ID and Id, the earlier column wins.
                    int index = columns.IndexOf(key);
                    if (index >= 0)
                    {
                        var val = row.ItemArray[index];
                        // The bool result is discarded: a cell with no conversion path leaves the
                        // property at its default.
                        TrySetValue(p, item, val);
                    }
                }
            }
            return item;
        }

        public static List<T> ToObjectList<T>(this DataTable dt) where T : new()
        {
            return dt.ToObjectList<T>(true);
        }

        public static List<T> ToObjectList<T>(this DataTable dt, bool ignoreCase) where T : new()
        {
            return GetList<T>(dt, ignoreCase);
        }

        /// <summary>
        /// Sets prop from a cell and returns false only when the value is not of the property type,
        /// is not going to a string, and is not IConvertible. A null or DBNull cell leaves the
        /// property untouched and still returns true. E.g. a decimal 3.7 going to an int property
        /// passes through ToType and becomes 4. An int going to int? also takes this path, as the
        /// boxed type differs from Nullable&lt;int&gt;. A failing conversion, such as "abc" to int,
        /// throws out of this method.
        /// </summary>
        private static bool TrySetValue(System.Reflection.PropertyInfo prop, object item, object value)
        {
            if (value != null && value != DBNull.Value)
            {
                if (prop.PropertyType == value.GetType())
                {
                    prop.SetValue(item, value, null);
                }
                else if (prop.PropertyType == typeof(string))
                {
                    prop.SetValue(item, value.ToString(), null);
                }
                else
                {
                    // check interface
                    IConvertible ic = value as IConvertible;
                    if (ic != null)
                    {
                        // A Nullable<> target takes its underlying type, which ToType can
                        // convert to. Conversion uses the current culture.
                        prop.SetValue(item, ic.ToType(Nullable.GetUnderlyingType(prop.PropertyType) ?? prop.PropertyType, null), null);
                    }
                    else
                    {
                        return false;
                    }
                }
            }
            return true;
        }

        /// <summary>
        /// Builds one T per row in row order, reading column names and properties once for the
        /// whole table; an empty table yields an empty list.
        /// </summary>
        private static List<T> GetList<T>(DataTable dt, bool ignoreCase) where T : new()
        {
            List<T> ls = new List<T>();
            List<string> columns = null;
            try
            {
                if (ignoreCase)
                    columns = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName.ToLower()).ToList();
                else
                    columns = dt.Columns.Cast<DataColumn>().Select(c => c.ColumnName).ToList();
                var ps = typeof(T).GetProperties();
                foreach (DataRow row in dt.Rows)
                {
                    T item = new T();
                    foreach (var p in ps)
                    {
                        if (p.CanWrite)
                        {
                            var key = p.Name;
                            ColumnDescAttribute desc = p.GetCustomAttributes(typeof(ColumnDescAttribute), true).FirstOrDefault() as ColumnDescAttribute;
                            if (desc != null)
                            {
                                if (desc.Ignore)
                                    continue;
                                if (!string.IsNullOrEmpty(desc.Name))
                                    key = desc.Name;
                            }

                            if (ignoreCase)
                                key = key.ToLower();

                            int index = columns.IndexOf(key);
                            if (index >= 0)
                            {
                                var val = row.ItemArray[index];
                                TrySetValue(p, item, val);
                            }
                        }
                    }
                    ls.Add(item);
                }
            }
            catch (Exception ex)
            {
                throw ex;
            }
            return ls;
        }

        /// <summary>
        /// ToSingle and ToList are plain static forms of ToObject and ToObjectList on a table, for
        /// callers not using extension syntax.
        /// </summary>
        public static T ToSingle<T>(DataTable dt) where T : new()
        {
            return ToSingle<T>(dt, true);
        }
        public static T ToSingle<T>(DataTable dt, bool ignoreCase) where T : new()
        {
            return GetList<T>(dt, ignoreCase).Single();
        }
        public static List<T> ToList<T>(DataTable dt) where T : new()
        {
            return ToList<T>(dt, true);
        }
        public static List<T> ToList<T>(DataTable dt, bool ignoreCase) where T : new()
        {
            return GetList<T>(dt, ignoreCase);
        }
        public static DataTable FromList<T>(this IEnumerable<T> list)
        {
            return FromList<T>(list, null, null, false);
        }
        /// <summary>
        /// Only readable properties whose column name passes fieldsFilter become columns, in
        /// reflection order; a null filter keeps them all. renames may then change a column's name,
        /// looked up by that column name and, failing that, by the property name. E.g. a Price
        /// property marked [ColumnDesc("price")], with renames {Price: Cost} and ignoreCase false:
        /// price finds no key, Price does, so the column is Cost.
        /// </summary>
        public static DataTable FromList<T>(IEnumerable<T> list, IEnumerable<string> fieldsFilter, Dictionary<string, string> renames, bool ignoreCase)
        {
            var ps = typeof(T).GetProperties();
            List<System.Reflection.PropertyInfo> filterPs = new List<System.Reflection.PropertyInfo>();
            List<string> colName = new List<string>();

            foreach (var p in ps)
            {
                if (p.CanRead)
                {
                    string actualColName = p.Name;
                    var desc = p.GetCustomAttributes(typeof(ColumnDescAttribute), true).FirstOrDefault() as ColumnDescAttribute;
                    if (desc != null)
                    {
                        if (desc.Ignore)
                            continue;
                        if (!string.IsNullOrEmpty(desc.Name))
                            actualColName = desc.Name;
                    }
                    if (fieldsFilter == null || fieldsFilter.FirstOrDefault(a => string.Compare(a, actualColName, ignoreCase) == 0) != null)
                    {
                        filterPs.Add(p);
                        colName.Add(actualColName);
                    }
                }
            }

            // The table itself is always named T.
            DataTable dt = new DataTable("T");
            for (int i = 0; i < filterPs.Count; i++)
            {
                var p = filterPs[i];
                var actualColName = colName[i];
                var rename = renames?.FirstOrDefault(e => string.Compare(e.Key, actualColName, ignoreCase) == 0);
                // With no match, FirstOrDefault gives a default pair whose Key is null, which this
                // test catches; rename is null only when renames itself is null.
                if (rename == null || rename.Value.Key == null)
                    rename = renames?.FirstOrDefault(e => string.Compare(e.Key, p.Name, ignoreCase) == 0);
                // A null or empty new name keeps the current one. Two columns ending with the same
                // name make Columns.Add throw DuplicateNameException.
                if (!string.IsNullOrEmpty(rename?.Value))
                {
                    actualColName = rename?.Value;
                }

                // DataColumn rejects Nullable<> types, so such a column takes the underlying type
                // and a null value is stored as DBNull.
                dt.Columns.Add(new DataColumn(actualColName, Nullable.GetUnderlyingType(p.PropertyType) ?? p.PropertyType));
            }
            foreach (var item in list)
            {
                DataRow row = dt.NewRow();
                // Cells are set by position, which lines up with the columns because both follow
                // filterPs.
                for (int i = 0; i < filterPs.Count; i++)
                {
                    var p = filterPs[i];
                    // A null value from the getter is stored as DBNull, which every column takes.
                    row[i]=( p.GetValue(item,null) ?? DBNull.Value);
                }
                dt.Rows.Add(row);
            }
            return dt;
        }
    }

    /// <summary>
    /// Sets the column name a property maps to in both directions, or with Ignore excludes the
    /// property from reading and writing tables.
    /// </summary>
    [AttributeUsage(AttributeTargets.Property, Inherited = false, AllowMultiple = false)]
	[System.Runtime.InteropServices.ComVisible(true)]
    public sealed class ColumnDescAttribute : Attribute
    {
        public ColumnDescAttribute()
            : base()
        {
        }
        public ColumnDescAttribute(string name)
            : base()
        {
            Name = name;
        }

        public string Name { get; set; }

        public bool Ignore { get; set; }
    }
}
