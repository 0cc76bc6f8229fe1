using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

namespace CalmeVia.SetupModule
{
    /// <summary>
    /// One line of a multi-selection list.
    /// </summary>
    public class CheckItem : INotifyPropertyChanged
    {
        private bool _isChecked;

        public int Id { get; set; }
        public string Name { get; set; }
        public bool IsChecked
        {
            get { return _isChecked; }
            set { _isChecked = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsChecked")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;
    }

    /// <summary>
    /// One choice of a combo box - Id = null for the "(none)" row.
    /// </summary>
    public class Choice
    {
        public int? Id { get; set; }
        public string Name { get; set; }

        // Equal by Id, so a rebuilt list still holds the picked choice and the combo keeps it.
        public override bool Equals(object obj) => obj is Choice c && c.Id == Id;
        public override int GetHashCode() => Id.GetHashCode();

        /// <summary>
        /// The items of a combo box, led by the "(none)" row.
        /// </summary>
        public static List<Choice> WithNone<T>(IEnumerable<T> items, Func<T, int> id, Func<T, string> name, string noneText = "(none)")
        {
            // The "(none)" row is always first, even when items is empty.
            List<Choice> list = new List<Choice> { new Choice { Id = null, Name = noneText } };
            // The selectors are called here for every item, not later on.
            list.AddRange(items.Select(x => new Choice { Id = id(x), Name = name(x) }));
            return list;
        }
    }
}
