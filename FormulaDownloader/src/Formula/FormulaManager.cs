/*
 * Manages a working set of up to FormulaMax formulas, the formula or ingredient selected for
 * editing, and transfer of the whole set to and from a connected device. Edits build a modified
 * copy of Formulas, or of an ingredient list, under _formulaLocker and assign it back through the
 * setter. WriteToDevice and ReadFromDevice open a connection from AppStat and probe it. They then
 * exchange one RFFORM command per formula header or ingredient through EnsureWriteRead, which adds
 * a checksum, retries, and throws TimeoutException when every attempt fails. Progress and its
 * colour are reported through AppStat, and any failure is logged and ends the transfer.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Windows;
using System.Xml.Serialization;

using GarvaNor;

namespace FormulaDownloader.Formula
{
    [Serializable]
    public class FormulaManager : ProfileBase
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

        LogHelper Log
        {
            get { return AppStat.Log; }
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
                return "WorkingFormulas.conf";
            }
        }

        public void Save()
        {
            Save(FilePath + "\\" + FileName);
        }

        public static FormulaManager Load()
        {
            return Load<FormulaManager>(FilePath + "\\" + FileName);
        }
        #endregion

        [XmlIgnore]
        public static int FormulaMax { get { return 30; } }

        private object _formulaLocker = new object();
        private List<FormulaInfo> _formulas = new List<FormulaInfo>();

        public List<FormulaInfo> Formulas
        {
            get { return _formulas; }
            // CountDesc is passed as well because its text is derived from this list.
            set { SetValue(ref _formulas, value, "Formulas", "CountDesc"); }
        }

        private FormulaInfo _selectedFormula;

        [XmlIgnore]
        public FormulaInfo SelectedFormula
        {
            get { return _selectedFormula; }
            set { SetValue(ref _selectedFormula, value, "SelectedFormula", "EditingFormulaVisible", "EditingIngredientVisible"); }
        }

        private IngredientInfo _selectedIngredient;

        [XmlIgnore]
        public IngredientInfo SelectedIngredient
        {
            get { return _selectedIngredient; }
            // Selecting an ingredient changes its parent formula and which editor is shown, so
            // those derived property names are passed along.
            set { SetValue(ref _selectedIngredient, value, "SelectedIngredient", "SelectedParentFormula", "EditingFormulaVisible", "EditingIngredientVisible"); }
        }

        [XmlIgnore]
        public string CountDesc
        {
            get
            {
                // Example: 3 formulas give "3/30".
                return string.Format("{0}/{1}", Formulas.Count, FormulaMax);
            }
        }

        [XmlIgnore]
        public Visibility EditingFormulaVisible
        {
            get
            {
                // The formula editor shows only when a formula is selected and no ingredient is. A
                // selected ingredient takes precedence and shows the ingredient editor instead.
                if(SelectedFormula == null ||
                    SelectedIngredient != null)
                {
                    return System.Windows.Visibility.Hidden;
                } else
                {
                    return System.Windows.Visibility.Visible;
                }
            }
        }

        [XmlIgnore]
        public Visibility EditingIngredientVisible
        {
            get
            {
                if (SelectedIngredient == null)
                {
                    return System.Windows.Visibility.Hidden;
                }
                else
                {
                    return System.Windows.Visibility.Visible;
                }
            }
        }

        [XmlIgnore]
        public FormulaInfo SelectedParentFormula
        {
            get
            {
                return GetParentForm(SelectedIngredient);
            }
        }

        /// <summary>
        /// Scans the formulas in order and returns the first one holding this exact ingredient
        /// instance, or null when none does.
        /// </summary>
        public FormulaInfo GetParentForm(IngredientInfo item)
        {
            foreach(FormulaInfo form in Formulas)
            {
                foreach(IngredientInfo ing in form.Ingredients)
                {
                    if(ing == item)
                    {
                        return form;
                    }
                }
            }

            return null;
        }

        public void ClearAllSelected()
        {
            foreach(FormulaInfo form in Formulas)
            {
                form.IsSelected = false;
            }
        }

        #region operations
        public bool Add(FormulaInfo formula)
        {
            // Returns false with no change for null or for a code already in the set. Only a new
            // code at full capacity raises the localized exception.
            if (formula == null ||
                Formulas.Exists(a => a.IsTheSameCode(formula.Code)))
            {
                return false;
            }

            if (Formulas.Count >= FormulaMax)
            {
                throw new System.Exception(LangHelper.GetString("txtNoMoreFormulaAdded"));
            }

            lock (_formulaLocker)
            {
                // The modified copy is assigned back so the change goes through the setter, which
                // also passes CountDesc.
                List<FormulaInfo> ret = Formulas.ToList();
                ret.Add(formula);
                Formulas = ret;
            }

            return true;
        }

        /// <summary>
        /// Throws only when the set is already full before anything is added. Otherwise codes are
        /// added in order until capacity is reached, and duplicates are skipped silently, both
        /// against existing entries and within the input. Example: with 28 formulas and 5 new
        /// distinct codes, 2 are added and 2 is returned.
        /// </summary>
        public int Add(IEnumerable<FormulaInfo> formulas)
        {
            if (formulas == null)
            {
                return 0;
            }

            if (Formulas.Count >= FormulaMax)
            {
                throw new System.Exception(LangHelper.GetString("txtNoMoreFormulaAdded"));
            }

            int cnt = 0;

            lock (_formulaLocker)
            {
                List<FormulaInfo> ret = Formulas.ToList();

                foreach (FormulaInfo formula in formulas)
                {
                    if(ret.Count >= FormulaMax)
                    {
                        break;
                    }

                    if (!ret.Exists(a => a.IsTheSameCode(formula.Code)))
                    {
                        ret.Add(formula);
                        cnt++;
                    }
                }

                // The setter runs only when at least one formula was added.
                if (cnt > 0)
                {
                    Formulas = ret;
                }
            }

            return cnt;
        }

        internal void Update(FormulaInfo oriForm, FormulaInfo newForm)
        {
            oriForm.MemberWiseCopyFrom(newForm);
        }

        public void Remove(FormulaInfo formula)
        {
            // Matching is by reference, so an equal copy of a formula is not removed.
            if (!Formulas.Exists(a => a == formula))
            {
                return;
            }

            lock (_formulaLocker)
            {
                List<FormulaInfo> ret = Formulas.ToList();
                ret.Remove(formula);
                Formulas = ret;
            }
        }

        public void Remove(FormulaInfo formula, IngredientInfo ingredient)
        {
            // The ingredient must be this exact instance within the given formula, otherwise
            // nothing happens. A copy of the list without it is assigned back through
            // formula.Ingredients.
            if (!formula.Ingredients.Exists(a => a == ingredient))
            {
                return;
            }

            lock (_formulaLocker)
            {
                List<IngredientInfo> ret = formula.Ingredients.ToList();
                ret.Remove(ingredient);
                formula.Ingredients = ret;
            }
        }

        public void SingleSelect(FormulaInfo formula)
        {
            foreach (FormulaInfo f in Formulas)
            {
                if (f == formula)
                {
                    f.IsSelected = true;
                }
                else
                {
                    f.IsSelected = false;
                }
            }
        }

        public List<FormulaInfo> SelectedFormulas
        {
            get
            {
                return Formulas.Where(f => f.IsSelected).ToList();
            }
        }

        /// <summary>
        /// Reads pass verifyPosition, so a reply is accepted only when it echoes the requested
        /// formula and ingredient positions.
        /// </summary>
        private SicsResponseInfo EnsureFormRead(IoBase conn, int formpos, int ingtpos)
        {
            return EnsureWriteRead(conn, formpos, ingtpos, null, SecToMs(Settings.CommTimeoutInSec), true);
        }

        private SicsResponseInfo EnsureFormWrite(IoBase conn, int formpos, int ingtpos, string content)
        {
            return EnsureWriteRead(conn, formpos, ingtpos, content, SecToMs(Settings.CommTimeoutInSec), false);
        }

        /// <summary>
        /// Builds the command from the RFFORM head, then each position that is not negative, then
        /// the content. Example: positions 2 and 1 with content "X" give "RFFORM 2 1 X"; positions
        /// -1 and -1 with "CLRALL" give "RFFORM CLRALL".
        /// </summary>
        private SicsResponseInfo EnsureWriteRead(IoBase conn, int formpos, int ingtpos, string content, int timeout, bool verifyPosition)
        {
            int retries = Settings.CommRetries;

            string head = "RFFORM";
            StringBuilder sb = new StringBuilder();
            sb.Append(head);

            if (formpos >= 0)
            {
                sb.Append(string.Format(" {0}", formpos));
            }

            if(ingtpos >= 0)
            {
                sb.Append(string.Format(" {0}", ingtpos));
            }

            if (!string.IsNullOrEmpty(content))
            {
                sb.Append(" " + content);
            }

            string writeStr = sb.ToString();

            string reply;
            SicsResponseInfo rsp;

            // Each attempt uses up one retry, whether it fails by exception, bad checksum or
            // mismatched positions. With CommRetries at zero or below, nothing is sent and
            // TimeoutException is thrown at once.
            while (retries-- > 0)
            {
                try
                {
                    byte[] writeData = FormulaInfo.GetBytesWithCheckSum(writeStr, Settings.Encoding);

                    conn.Write(writeData, 0, writeData.Length, timeout);
                    reply = conn.WriteReadMeaningfulLine(null, new string[] { head, "ES" }, timeout);

                    if (FormulaInfo.VerifyCheckSum(reply, Settings.Encoding))
                    {
                        rsp = SicsResponseInfo.TryParseSicsResponse(reply);

                        // When position checking is off, or either position is negative, any reply
                        // with a valid checksum is returned.
                        if (verifyPosition && formpos >= 0 && ingtpos >= 0)
                        {
                            // int.Parse on a short or non-numeric reply throws, and the catch
                            // turns that into another attempt.
                            if (formpos == int.Parse(rsp.Params[0]) &&
                                ingtpos == int.Parse(rsp.Params[1]))
                            {
                                return rsp;
                            }
                        }
                        else
                        {
                            return rsp;
                        }
                    }

                }
                catch (Exception)
                {
                }
            }

            throw new TimeoutException();
        }

        /// <summary>
        /// Erases the device's formulas, then writes each non-empty formula as a header, its
        /// ingredients and an END marker, then saves and shows a message on the device. Any answer
        /// that is not OK throws. The error is logged, the progress colour turns red, and the run
        /// stops. Once a connection was built, it is closed in every case.
        /// </summary>
        public void WriteToDevice()
        {
            IoBase conn = AppStat.BuildConnection();
            if (conn == null)
            {
                return;
            }

            try
            {
                conn.SetLogProc(null, (string msg) => { Log.D("Form", msg); }, (string msg) => { Log.E("Form", msg); });

                AppStat.OperatingProgress = 0;
                AppStat.OperatingProgressForeground = System.Windows.Media.Brushes.Lime;
                Log.N(LogTag, string.Format("{0} {1}", LangHelper.GetString("txtBuildCommunication"), AppStat.ConnectionParams));
                conn.Open();

                int timeout = SecToMs(Settings.CommTimeoutInSec);

                Log.N(LogTag, LangHelper.GetString("txtEnsureComm"));
                // This exchange comes before any formula command, so an exception here reaches the
                // catch before CLRALL has erased anything.
                conn.WriteReadMeaningfulLine("xxx", "ES", timeout);

                // Each non-empty formula counts one step for its header plus one per ingredient.
                // Example: ingredient counts 3, 0 and 2 give 4 + 3 = 7 steps. When every formula
                // is empty the total is 0, but then no progress update runs, so nothing divides by
                // zero.
                int totalSteps = 0;
                foreach (FormulaInfo formula in Formulas)
                {
                    if (formula.Ingredients.Count != 0)
                    {
                        totalSteps += (formula.Ingredients.Count + 1);
                    }
                }

                int workStep = 0;

                Log.N(LogTag, LangHelper.GetString("txtClearAll"));
                SicsResponseInfo rsp = EnsureFormWrite(conn, -1, -1, "CLRALL");

                if (rsp.Action != SicsResponseInfo.EAction.action_ok)
                {
                    throw new Exception("ans: " + rsp.CommandLine);
                }

                // formpos is the list index. Skipping an empty formula therefore leaves its device
                // slot unwritten after CLRALL instead of shifting later formulas down.
                for (int formpos = 0; formpos < Formulas.Count; formpos++)
                {
                    FormulaInfo frm = Formulas[formpos];

                    if (frm.Ingredients.Count == 0)
                    {
                        continue;
                    }

                    Log.N(LogTag, string.Format("{0} / {1} {2} \"{3}\"",
                        formpos + 1,
                        Formulas.Count,
                        LangHelper.GetString("txtWriting"),
                        frm.Name));

                    // Ingredient position 0 carries the formula header, and ingredients go to
                    // positions 1 and up.
                    rsp = EnsureFormWrite(conn, formpos, 0, frm.ToCmdContent);
                    
                    if (rsp.Action != SicsResponseInfo.EAction.action_ok)
                    {
                        throw new Exception("ans: " + rsp.CommandLine);
                    }

                    workStep++;
                    AppStat.OperatingProgress = workStep * 100.0 / totalSteps;

                    for (int ingtpos = 0; ingtpos < frm.Ingredients.Count; ingtpos++)
                    {
                        // Ingredients beyond IngredientMax only produce a warning, yet still count
                        // a progress step, so the total steps are all reached.
                        if(ingtpos < FormulaInfo.IngredientMax)
                        {
                            IngredientInfo ing = frm.Ingredients[ingtpos];

                            rsp = EnsureFormWrite(conn, formpos, ingtpos + 1, ing.ToCmdContent);

                            if (rsp.Action != SicsResponseInfo.EAction.action_ok)
                            {
                                throw new Exception("ans: " + rsp.CommandLine);
                            }
                        }
                        else
                        {
                            Log.W(LogTag, LangHelper.GetString("txtTooMoreIngredient"));
                        }

                        workStep++;
                        AppStat.OperatingProgress = workStep * 100.0 / totalSteps;
                    }

                    // A full formula has no free position left for the END marker, so END is
                    // written only when there are fewer than IngredientMax ingredients. Example:
                    // with 2 ingredients, END goes to position 3.
                    if (frm.Ingredients.Count < FormulaInfo.IngredientMax)
                    {
                        rsp = EnsureFormWrite(conn, formpos, frm.Ingredients.Count + 1, "END");
                        if (rsp.Action != SicsResponseInfo.EAction.action_ok)
                        {
                            throw new Exception("ans: " + rsp.CommandLine);
                        }
                    }
                }

                Log.N(LogTag, LangHelper.GetString("txtSaving"));
                rsp = EnsureFormWrite(conn, -1, -1, "SAVE");
                if (rsp.Action != SicsResponseInfo.EAction.action_ok)
                {
                    throw new Exception("ans: " + rsp.CommandLine);
                }

                rsp = EnsureFormWrite(conn, -1, -1, string.Format("POPMSG \"{0} formula records have been written.\"", Formulas.Count));
                if (rsp.Action != SicsResponseInfo.EAction.action_ok)
                {
                    throw new Exception("ans: " + rsp.CommandLine);
                }

                Log.N(LogTag, LangHelper.GetString("txtDone"));
            }
            catch (Exception e)
            {
                AppStat.OperatingProgressForeground = System.Windows.Media.Brushes.Red;
                Log.E(LogTag, e.Message);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }

        /// <summary>
        /// Reads every device slot into a new list and replaces Formulas only after all slots have
        /// been read. A failure partway through leaves the current set unchanged.
        /// </summary>
        public void ReadFromDevice()
        {
            IoBase conn = AppStat.BuildConnection();
            if (conn == null)
            {
                return;
            }

            try
            {
                conn.SetLogProc(null, (string msg) => { Log.D("Form", msg); }, (string msg) => { Log.E("Form", msg); });

                AppStat.OperatingProgress = 0;
                AppStat.OperatingProgressForeground = System.Windows.Media.Brushes.Lime;

                Log.N(LogTag, string.Format("{0} {1}", LangHelper.GetString("txtBuildCommunication"), AppStat.ConnectionParams));
                conn.Open();

                int timeout = SecToMs(Settings.CommTimeoutInSec);

                string empty = "empty";

                Log.N(LogTag, LangHelper.GetString("txtEnsureComm"));
                conn.WriteReadMeaningfulLine("xxx", "ES", timeout);

                int totalItems = 0;
                int workedItems = 0;

                // Progress is counted in slots of IngredientMax items each, whatever a slot
                // actually holds.
                totalItems = FormulaMax * FormulaInfo.IngredientMax;

                List<FormulaInfo> ret = new List<FormulaInfo>();
                for (int formpos = 0; formpos < FormulaMax; formpos++)
                {
                    Log.N(LogTag, string.Format("{0} {1} / {2}", LangHelper.GetString("txtReading"), formpos + 1, FormulaMax));

                    SicsResponseInfo formRsp = EnsureFormRead(conn, formpos, 0);
                    // A slot whose third parameter reads "empty", in any letter case, holds no
                    // formula. Otherwise parameters 2 to 5 are code, name, volume and unit number.
                    // Volume is parsed with the invariant culture, so it needs a dot as decimal
                    // separator.
                    if (formRsp.GetParamOrDefault(2).ToLower() != empty)
                    {
                        FormulaInfo form = new FormulaInfo
                        {
                            Code = formRsp.GetParamOrDefault(2),
                            Name = formRsp.GetParamOrDefault(3),
                            Volume = double.Parse(formRsp.GetParamOrDefault(4), CultureInfo.InvariantCulture),
                            WeightUnit = (FormulaInfo.Unit)int.Parse(formRsp.GetParamOrDefault(5))
                        };

                        workedItems++;
                        AppStat.OperatingProgress = workedItems * 100.0 / totalItems;

                        for (int ingtpos = 0; ingtpos < FormulaInfo.IngredientMax; ingtpos++)
                        {
                            SicsResponseInfo ingtRsp = EnsureFormRead(conn, formpos, ingtpos + 1);
                            // The first empty ingredient position ends the formula, so ingredients
                            // after a gap are not read.
                            if (ingtRsp.GetParamOrDefault(2).ToLower() == empty)
                            {
                                break;
                            }

                            IngredientInfo ingt = new IngredientInfo
                            {
                                Code = ingtRsp.GetParamOrDefault(2),
                                Name = ingtRsp.GetParamOrDefault(3),
                                Weight = decimal.Parse(ingtRsp.GetParamOrDefault(4), CultureInfo.InvariantCulture),
                                Tolerance = decimal.Parse(ingtRsp.GetParamOrDefault(5), CultureInfo.InvariantCulture)
                            };

                            form.Ingredients.Add(ingt);

                            workedItems++;
                            AppStat.OperatingProgress = workedItems * 100.0 / totalItems;
                        }

                        ret.Add(form);
                    }

                    // Progress jumps to the end of the slot. Example: after slot 0 it is
                    // IngredientMax / (30 × IngredientMax), about 3.3%, whether the slot was empty
                    // or full.
                    workedItems = (formpos + 1) * FormulaInfo.IngredientMax;
                    AppStat.OperatingProgress = workedItems * 100.0 / totalItems;
                }

                Formulas = ret;

                Log.N(LogTag, LangHelper.GetString("txtDone"));
                Log.N(LogTag, string.Format(LangHelper.GetString("txtNFormulaRead"), Formulas.Count));
            }
            catch (Exception e)
            {
                AppStat.OperatingProgressForeground = System.Windows.Media.Brushes.Red;
                Log.E(LogTag, e.Message);
            }
            finally
            {
                if (conn != null)
                {
                    conn.Close();
                }
            }
        }
        #endregion

        private static string LogTag { get; } = "FormulaManager";
        
        [XmlIgnore]
        public string IconImageName
        {
            get
            {
                return "Images/working_form.png";
            }
        }
    }
}
