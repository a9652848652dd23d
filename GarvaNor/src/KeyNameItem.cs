/*
 * Key and display-name pair, marked serializable, whose setters both go through SetValue inherited
 * from NotifyPropertyChanged; Key is an object, so any value can be stored.
 */
using System;

namespace GarvaNor
{
    [Serializable]
    public class KeyNameItem : NotifyPropertyChanged
    {
        public KeyNameItem() { }
        public KeyNameItem(object key, string name)
        {
            Key = key; Name = name;
        }
        private object _key;
        public object Key
        {
            get { return _key; }
            set { this.SetValue(ref _key, value); }
        }
        private string _name;
        public string Name
        {
            get { return _name; }
            set { this.SetValue(ref _name, value); }
        }
    }
}
