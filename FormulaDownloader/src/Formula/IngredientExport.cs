/*
 * Converts ingredient library items to flat export rows of code, name and remark, and back again.
 * ToIngredient keeps one item per code. The first row with a given code supplies its name and
 * remark, and later rows whose code matches are dropped.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarvaNor;

namespace FormulaDownloader.Formula
{
    [Serializable]
    public class IngredientExport
    {
        #region data property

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
        #endregion

        public string IngredientCode { get; set; }

        public string IngredientName { get; set; }

        public string IngredientRemark { get; set; }

        public static List<IngredientExport> ToExports(IEnumerable<IngredientLibItemInfo> ingredients)
        {
            List<IngredientExport> ret = new List<IngredientExport>();
            foreach (IngredientLibItemInfo ing in ingredients)
            {
                IngredientExport export = new IngredientExport()
                {
                    IngredientCode = ing.Code,
                    IngredientName = ing.Name,
                    IngredientRemark = ing.Remark
                };
                ret.Add(export);
            }

            return ret;
        }

        public static List<IngredientLibItemInfo> ToIngredient(IEnumerable<IngredientExport> imports)
        {
            List<IngredientLibItemInfo> ret = new List<IngredientLibItemInfo>();

            foreach (IngredientExport export in imports)
            {
                // Looks up the result list with IsTheSameCode. Example: rows (A, "salt") and (A,
                // "sugar") give one item A named "salt".
                IngredientLibItemInfo ing = ret.Where(f => f.IsTheSameCode(export.IngredientCode)).FirstOrDefault();
                if (ing == null)
                {
                    ing = new IngredientLibItemInfo() { Code = export.IngredientCode, Name = export.IngredientName, Remark = export.IngredientRemark};
                    ret.Add(ing);
                }
            }

            return ret;
        }
    }
}
