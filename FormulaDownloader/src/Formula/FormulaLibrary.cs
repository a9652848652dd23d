/*
 * Keeps the formula library together with a usage activity for each code, plus a joined,
 * filterable view of both for display. Each change to Formulas or Activities replaces the list
 * through its setter and then calls BuildLongFormulas. That call rebuilds LongFormulas and
 * reapplies the last filter keyword, which keeps FilteredLongFormulas in step. Formulas,
 * Activities and LongFormulas go through Save and Load. The selected item and the filtered view
 * are marked XmlIgnore and are rebuilt at run time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

using GarvaNor;

namespace FormulaDownloader.Formula
{
    public class FormulaLibrary : ProfileBase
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

        #region storage
        public static string FilePath
        {
            get
            {
                return ".\\";
            }
        }

        public static string FileName
        {
            get
            {
                return "FormulaLibrary.conf";
            }
        }

        public void Save()
        {
            Save(FilePath + "\\" + FileName);
        }

        public static FormulaLibrary Load()
        {
            return Load<FormulaLibrary>(FilePath + "\\" + FileName);
        }
        #endregion

        private List<FormulaInfo> _formulas = new List<FormulaInfo>();

        public List<FormulaInfo> Formulas
        {
            get { return _formulas; }
            set { SetValue(ref _formulas, value, "Formulas"); }
        }

        private List<FormulaActivity> _activities = new List<FormulaActivity>();

        public List<FormulaActivity> Activities
        {
            get { return _activities; }
            set { SetValue(ref _activities, value, "Activities"); }
        }

        private List<LongFormula> _longFormulas = new List<LongFormula>();

        public List<LongFormula> LongFormulas
        {
            get { return _longFormulas; }
            set { SetValue(ref _longFormulas, value, "LongFormulas"); }
        }

        private LongFormula _selectedLongFormula;

        [XmlIgnore]
        public LongFormula SelectedLongFormula
        {
            get { return _selectedLongFormula; }
            set { SetValue(ref _selectedLongFormula, value, "SelectedLongFormula"); }
        }

        private List<LongFormula> _filteredLongFormulas = new List<LongFormula>();

        [XmlIgnore]
        public List<LongFormula> FilteredLongFormulas
        {
            get { return _filteredLongFormulas; }
            set { SetValue(ref _filteredLongFormulas, value, "FilteredLongFormulas"); }
        }

        public void BuildLongFormulas()
        {
            // Codes are matched ignoring case, as IsTheSameCode matches them.
            List<LongFormula> items = Formulas.GroupJoin(
                Activities,
                f => f.Code,
                a => a.FormulaCode,
                (f, a2) => new LongFormula
                {
                    Formula = f,
                    Activity = a2.FirstOrDefault()
                },
                StringComparer.CurrentCultureIgnoreCase).ToList();

            LongFormulas = items;
            ReFilter();
        }

        private string LastFilterKeyword
        {
            get;set;
        }

        public void Filter(string keyword)
        {
            // The keyword is kept so that later rebuilds from Add, Remove or IncreaseActivity
            // apply the same filter again.
            LastFilterKeyword = keyword;
            ReFilter();
        }

        private void ReFilter()
        {
            // A null or empty keyword shows every item, as a copy, so the filtered list is a
            // separate list from LongFormulas. Any other keyword is tested with
            // FormulaInfo.Contains.
            if (string.IsNullOrEmpty(LastFilterKeyword))
            {
                FilteredLongFormulas = LongFormulas.ToList();
            } 
            else
            {
                FilteredLongFormulas = LongFormulas.Where(f => f.Formula.Contains(LastFilterKeyword)).ToList();
            }
        }

        #region operations
        public bool CodeExists(FormulaInfo formula)
        {
            // A clash needs the same code on a formula with a different UUID. Checking a formula
            // that the library already holds therefore does not report a conflict with itself.
            return Formulas.Exists(f => f.IsTheSameCode(formula.Code) && !f.IsTheSameOne(formula.UUID));
        }

        public void Add(FormulaInfo formula)
        {
            if(CodeExists(formula))
            {
                throw new Exception(LangHelper.GetString("txtFormulaExists"));
            }

            List<FormulaInfo> ret = Formulas.ToList();
            ret.Add(formula);
            Formulas = ret;

            BuildLongFormulas();
        }

        public void Update(FormulaInfo oriForm, FormulaInfo newForm)
        {
            // On success the members of newForm are copied into oriForm in place. LongFormula
            // entries hold that same instance, so the joined view shows the new values without a
            // rebuild.
            if (CodeExists(newForm))
            {
                throw new Exception(LangHelper.GetString("txtFormulaExists"));
            }

            oriForm.MemberWiseCopyFrom(newForm);
        }

        public void Remove(FormulaInfo formula)
        {
            // If the formula is not in the list, the list stays the same but is still replaced and
            // the view rebuilt.
            List<FormulaInfo> ret = Formulas.ToList();
            ret.Remove(formula);
            Formulas = ret;

            BuildLongFormulas();
        }

        public void SingleSelect(FormulaInfo formula)
        {
            // Matching is by reference, so passing null or a formula that is not in the library
            // clears every selection.
            foreach (FormulaInfo f in Formulas)
            {
                if(f == formula)
                {
                    f.IsSelected = true;
                } else
                {
                    f.IsSelected = false;
                }
            }
        }

        public List<FormulaInfo> SelectedFormulas
        {
            get
            {
                // Builds a new list on each read, so changing it does not change Formulas.
                return Formulas.Where(f => f.IsSelected).ToList();
            }
        }

        public void IncreaseActivity(FormulaInfo formula)
        {
            FormulaActivity activity = Activities
                .Where(a => formula.IsTheSameCode(a.FormulaCode))
                .FirstOrDefault();
            // A new activity has to be joined to its formula, so the list is replaced and the view
            // rebuilt. An existing activity is already held by its LongFormula and is increased in
            // place.
            if(activity == null)
            {
                activity = new FormulaActivity() { FormulaCode = formula.Code };
                activity.Increase();

                var list = Activities.ToList();
                list.Add(activity);
                Activities = list;

                BuildLongFormulas();
            } else
            {
                activity.Increase();
            }
        }
        #endregion

        [XmlIgnore]
        public string IconImageName
        {
            get
            {
                return "Images/form_lib.png";
            }
        }
    }
}
