/*
 * Converts between formulas with nested ingredients and flat rows holding one ingredient each, in
 * both directions. ToExports repeats a formula's code and name on the row of every one of its
 * ingredients, and ToFormulas groups the rows by code back into formulas. Only codes, names,
 * weights and tolerances are carried. Other formula members, such as Volume and WeightUnit, stay
 * at their defaults after a round trip.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using GarvaNor;

namespace FormulaDownloader.Formula
{
    [Serializable]
    public class FormulaExport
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

        public string Code { get; set; }

        public string Name { get; set; }

        public string IngredientCode { get; set; }

        public string IngredientName { get; set; }

        [ColumnDesc("IngredientWeight(g)")]
        public double IngredientWeight { get; set; }

        [ColumnDesc("IngredientTolerance(g)")]
        public double IngredientTolerance { get; set; }

        #region convert methods
        public static List<FormulaExport> ToExports(IEnumerable<FormulaInfo> formulas)
        {
            List<FormulaExport> ret = new List<FormulaExport>();
            foreach (FormulaInfo formula in formulas)
            {
                // A formula without ingredients still yields one row, with only Code and Name set,
                // so it survives export. ToFormulas recognises such a row by its empty
                // IngredientCode.
                if(formula.Ingredients.Count == 0)
                {
                    FormulaExport export = new FormulaExport()
                    {
                        Code = formula.Code,
                        Name = formula.Name
                    };
                    ret.Add(export);

                    continue;
                }

                foreach (IngredientInfo ingredient in formula.Ingredients)
                {
                    FormulaExport export = new FormulaExport()
                    {
                        Code = formula.Code,
                        Name = formula.Name,
                        IngredientCode = ingredient.Code,
                        IngredientName = ingredient.Name,
                        IngredientWeight = ingredient.WeightDouble,
                        IngredientTolerance = ingredient.ToleranceDouble
                    };

                    ret.Add(export);
                }
            }

            return ret;
        }

        public static List<FormulaInfo> ToFormulas(IEnumerable<FormulaExport> imports)
        {
            List<FormulaInfo> ret = new List<FormulaInfo>();

            foreach (FormulaExport export in imports)
            {
                // Rows merge into the first formula in the result whose code passes IsTheSameCode,
                // so the formula's Name comes from the first row seen. Example: rows (F1, A), (F1,
                // B) and (F2, no ingredient) give F1 with A and B, and F2 with no ingredients. The
                // lookup scans the result list once for every row.
                FormulaInfo formula = ret.Where(f => f.IsTheSameCode(export.Code)).FirstOrDefault();
                if(formula == null)
                {
                    formula = new FormulaInfo() { Code = export.Code, Name = export.Name };
                    ret.Add(formula);
                }

                // Skipping an empty ingredient code keeps the placeholder row of an
                // ingredient-less formula from adding a blank ingredient.
                if(!string.IsNullOrEmpty(export.IngredientCode))
                {
                    IngredientInfo ingredient = new IngredientInfo()
                    {
                        Code = export.IngredientCode,
                        Name = export.IngredientName,
                        WeightDouble = export.IngredientWeight,
                        ToleranceDouble = export.IngredientTolerance
                    };
                    formula.Ingredients.Add(ingredient);
                }
            }

            return ret;
        }
        #endregion
    }
}
