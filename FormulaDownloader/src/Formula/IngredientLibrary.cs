/*
 * The ingredient library, saved to and loaded from IngredientLibrary.conf through the base profile
 * Save and Load. It holds library entries and per-code usage counters. BuildLongIngredient pairs
 * each entry with its counter by code into LongIngredients, and ReFilter derives
 * FilteredLongIngredients from the last keyword. Add, Remove and the creation of a new counter
 * each rebuild both lists. Lists are replaced with changed copies rather than edited in place, so
 * their setters run. Codes must be unique, ignoring case, among entries with different UUIDs, and
 * Add and Update check this.
 */
using GarvaNor;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Serialization;

namespace FormulaDownloader.Formula
{
    [Serializable()]
    public class IngredientLibrary : ProfileBase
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

        /// <summary>
        /// A relative path, so the file resolves against the process's current working directory.
        /// </summary>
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
                return "IngredientLibrary.conf";
            }
        }
        public void Save()
        {
            Save($"{FilePath}\\{FileName}");
        }

        public static IngredientLibrary Load()
        {
            return Load<IngredientLibrary>($"{FilePath}\\{FileName}");
        }

        #region Ingredient

        List<IngredientLibItemInfo> _ingredient = new List<IngredientLibItemInfo>();

        public List<IngredientLibItemInfo> Ingredient
        {
            get
            {
                return _ingredient;
            }

            set
            {
                SetValue(ref _ingredient, value);
            }
        }

        #endregion

        #region Activities
        List<IngredientActivity> _activities = new List<IngredientActivity>();

        public List<IngredientActivity> Activities
        {
            get
            {
                return _activities;
            }

            set
            {
                SetValue(ref _activities, value);
            }
        }
        #endregion

        #region LongIngredient
        /// <summary>
        /// Not saved. BuildLongIngredient fills it from Ingredient and Activities.
        /// </summary>
        List<LongIngredient> _longIngredient = new List<LongIngredient>();

        [XmlIgnore]
        public List<LongIngredient> LongIngredients
        {
            get
            {
                return _longIngredient;
            }

            set
            {
                SetValue(ref _longIngredient, value);
            }
        }

        /// <summary>
        /// Kept so ReFilter can apply the same keyword again after BuildLongIngredient rebuilds the
        /// list.
        /// </summary>
        private string LastFilterKeyword { get; set; }

        public void Filter(string keyword)
        {
            LastFilterKeyword = keyword;

            ReFilter();
        }

        /// <summary>
        /// A null or empty keyword copies every entry. Otherwise it keeps entries whose code or
        /// name contains the keyword, ignoring case. Both branches build a new list, so the setter
        /// always receives a new reference.
        /// </summary>
        private void ReFilter()
        {
            if (string.IsNullOrEmpty(LastFilterKeyword))
            {
                FilteredLongIngredients = LongIngredients.ToList();
            }
            else
            {
                FilteredLongIngredients = LongIngredients.
                            Where(f => f.Ingredient.Contains(LastFilterKeyword)).ToList();
            }
        }

        LongIngredient _selectedLongIngredient;

        [XmlIgnore]
        public LongIngredient SelectedLongIngredient
        {
            get
            {
                return _selectedLongIngredient;
            }

            set
            {
                SetValue(ref _selectedLongIngredient, value, nameof(SelectedLongIngredient));
            }
        }

        List<LongIngredient> _filteredLongIngredients = new List<LongIngredient>();

        [XmlIgnore]
        public List<LongIngredient> FilteredLongIngredients
        {
            get
            {
                return _filteredLongIngredients;
            }

            set
            {
                SetValue(ref _filteredLongIngredients, value);
            }
        }
        #endregion

        /// <summary>
        /// GroupJoin keeps every library entry, in Ingredient order, even one with no counter; that
        /// entry gets Activity null. If several counters match one code, the first in Activities is
        /// used. Example: entries "A1" and "b2" with one counter "a1" give A1 paired with that
        /// counter and b2 with null. The filter is then applied again.
        /// </summary>
        public void BuildLongIngredient()
        {
            // Codes are matched ignoring case, as IncreaseActivity matches them.
            var coll = Ingredient.GroupJoin(Activities, i => i.Code, a => a.IngredientCode,
                       (i, aa) => new LongIngredient { Ingredient = i, Activity = aa.FirstOrDefault() },
                       StringComparer.CurrentCultureIgnoreCase);

            LongIngredients = coll.ToList();

            ReFilter();

        }

        /// <summary>
        /// Builds a new list on every read.
        /// </summary>
        public List<IngredientLibItemInfo> SelectedIngredients
        {
            get
            {
                return Ingredient.Where(f => f.IsSelected == true).ToList();
            }
        }

        /// <summary>
        /// True only when another entry, one with a different UUID, has the same code ignoring
        /// case. An entry never clashes with itself, so an update that keeps its own code passes.
        /// </summary>
        public bool CodeExists(IngredientLibItemInfo ingredient)
        {
            return Ingredient.Exists(f => f.IsTheSameCode(ingredient.Code) && !f.IsTheSameOne(ingredient.UUID));
        }

        /// <summary>
        /// The duplicate check runs first, so a clash throws before anything changes.
        /// </summary>
        public void Add(IngredientLibItemInfo ingredient)
        {
            if (CodeExists(ingredient))
            {
                throw new Exception(LangHelper.GetString("txtIngredientExists"));
            }

            List<IngredientLibItemInfo> temp = Ingredient.ToList();
            temp.Add(ingredient);
            Ingredient = temp;
            BuildLongIngredient();
        }

        /// <summary>
        /// The new values are checked against every entry except those sharing newForm's UUID, then
        /// copied onto the original object. LongIngredients is not rebuilt here.
        /// </summary>
        public void Update(IngredientLibItemInfo oriForm, IngredientLibItemInfo newForm)
        {
            if (CodeExists(newForm))
            {
                throw new Exception(LangHelper.GetString("txtIngredientExists"));
            }

            oriForm.MemberWiseCopyFrom(newForm);
        }

        /// <summary>
        /// Works on a copy; if the entry is not in the list, the list is still replaced and
        /// rebuilt, but its content is unchanged.
        /// </summary>
        public void Remove(IngredientLibItemInfo ingredient)
        {
            List<IngredientLibItemInfo> temp = Ingredient.ToList();
            temp.Remove(ingredient);
            Ingredient = temp;
            BuildLongIngredient();
        }

        /// <summary>
        /// Marks the given entry, compared with ==, and clears the flag on every other entry.
        /// </summary>
        public void SingleSelect(IngredientLibItemInfo ingredient)
        {
            foreach (var item in Ingredient)
            {
                if (item == ingredient)
                {
                    item.IsSelected = true;
                }
                else
                {
                    item.IsSelected = false;
                }
            }
        }

        /// <summary>
        /// Looks up the counter by code, ignoring case. A new counter starts at 1 and is added to a
        /// copy of the list, which forces a rebuild so the join can pair it. An existing counter is
        /// incremented in place; the LongIngredient entries already hold that same object, so no
        /// rebuild is needed.
        /// </summary>
        public void IncreaseActivity(IngredientLibItemInfo ingredient)
        {
            var activity = Activities.FirstOrDefault(a => ingredient.IsTheSameCode(a.IngredientCode));

            if (activity == null)
            {
                activity = new IngredientActivity { IngredientCode = ingredient.Code };
                activity.Increase();
                var temp = Activities.ToList();
                temp.Add(activity);
                Activities = temp;
                BuildLongIngredient();
            }
            else
            {
                activity.Increase();
            }
        }

        [XmlIgnore]
        public string IconImageName
        {
            get
            {
                return "Images/ingredient.png";
            }
        }
    }

    /// <summary>
    /// Pairs one library entry with its usage counter for display. Activity is null when no counter
    /// with that code exists.
    /// </summary>
    public class LongIngredient : NotifyPropertyChanged
    {
        IngredientLibItemInfo _ingredient;

        public IngredientLibItemInfo Ingredient
        {
            get
            {
                return _ingredient;
            }

            set
            {
                SetValue(ref _ingredient, value);
            }
        }

        IngredientActivity _activity;

        public IngredientActivity Activity
        {
            get
            {
                return _activity;
            }

            set
            {
                SetValue(ref _activity, value);
            }
        }
    }
}
