/*
 * Pairs one formula with its usage activity, which is null when none matches, and passes each
 * replacement through SetValue.
 */
using GarvaNor;

namespace FormulaDownloader.Formula
{
    public class LongFormula : NotifyPropertyChanged
    {
        private FormulaInfo _formula;

        public FormulaInfo Formula
        {
            get { return _formula; }
            set { SetValue(ref _formula, value, "Formula"); }
        }

        private FormulaActivity _activity;

        public FormulaActivity Activity
        {
            get { return _activity; }
            set { SetValue(ref _activity, value, "Activity"); }
        }
    }

}
