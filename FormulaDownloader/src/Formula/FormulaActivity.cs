/*
 * Two serializable usage counters, each pairing a code string with an integer count: one for
 * formulas, one for ingredients. Every property write goes through the base SetValue with the
 * property's name. Increase adds one through the Activity setter rather than the field, so that
 * path also runs SetValue.
 */
using System;
using GarvaNor;

namespace FormulaDownloader.Formula
{
    [Serializable()]
    public class FormulaActivity : NotifyPropertyChanged
    {
        string _formulaCode;

        public string FormulaCode
        {
            get
            {
                return _formulaCode;
            }

            set
            {
                SetValue(ref _formulaCode, value, nameof(FormulaCode));
            }
        }

        int _activity;

        public int Activity
        {
            get
            {
                return _activity;
            }

            set
            {
                SetValue(ref _activity, value, nameof(Activity));
            }
        }

        /// <summary>
        /// Increments through the property, not the field, so SetValue sees the new count; a fresh
        /// instance goes from 0 to 1.
        /// </summary>
        public void Increase()
        {
            Activity++;
        }
    }

    [Serializable()]
    public class IngredientActivity : NotifyPropertyChanged
    {
        string _ingredientCode;

        public string IngredientCode
        {
            get
            {
                return _ingredientCode;
            }

            set
            {
                SetValue(ref _ingredientCode, value, nameof(IngredientCode));
            }
        }

        int _activity;

        public int Activity
        {
            get
            {
                return _activity;
            }

            set
            {
                SetValue(ref _activity, value, nameof(Activity));
            }
        }

        /// <summary>
        /// Same as FormulaActivity.Increase. IngredientLibrary.IncreaseActivity calls it on the
        /// shared counter object, so the paired LongIngredient sees the new count without a
        /// rebuild.
        /// </summary>
        public void Increase()
        {
            Activity++;
        }
    }
}
