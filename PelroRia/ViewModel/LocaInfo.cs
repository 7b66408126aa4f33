/*
 * A bindable record holding an area code, English and Chinese area names and a continent. Each
 * setter stores a new value and raises PropertyChanged only when the string actually differs from
 * the stored one. The event's subscriber list lives in a private delegate field that add and
 * remove update with lock-free compare-and-swap retry loops, so concurrent subscriptions are not
 * lost.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace PelroRia.ViewModel
{
    public class LocaInfo : INotifyPropertyChanged
    {
        private string areaCode;
        /// <summary>
        /// Assigning the same text twice raises the event once: setting "86" over "86" does
        /// nothing, while null to "86" stores and notifies. The notified name comes from the string
        /// table lookup, not from nameof.
        /// </summary>
        public string AreaCode
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return areaCode; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (AreStringsDifferent(value, areaCode)) { areaCode = value; OnPropertyChanged(StringTable.StringResources.kjYoXO2uA(0)); } }
        }

        private string areaNameEN;
        public string AreaNameEN
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return areaNameEN; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (AreStringsDifferent(value, areaNameEN)) { areaNameEN = value; OnPropertyChanged(StringTable.StringResources.kjYoXO2uA(20)); } }
        }

        private string areaNameZH;
        public string AreaNameZH
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return areaNameZH; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (AreStringsDifferent(value, areaNameZH)) { areaNameZH = value; OnPropertyChanged(StringTable.StringResources.kjYoXO2uA(44)); } }
        }

        private string continent;
        public string Continent
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return continent; }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set { if (AreStringsDifferent(value, continent)) { continent = value; OnPropertyChanged(StringTable.StringResources.kjYoXO2uA(68)); } }
        }

        /// <summary>
        /// Combined invocation list of all subscribers; it is null while nobody is subscribed.
        /// </summary>
        private PropertyChangedEventHandler propertyChanged;
        public event PropertyChangedEventHandler PropertyChanged
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            add
            {
                System.ComponentModel.PropertyChangedEventHandler _original_; System.ComponentModel.PropertyChangedEventHandler _comparand_; System.ComponentModel.PropertyChangedEventHandler _changed_;
                _original_ = propertyChanged;
                // Takes a snapshot, builds a combined delegate from it and swaps it in only if the
                // field still equals the snapshot; if another thread changed it in between, the
                // loop retries with the newer value.
                do
                {
                    _comparand_ = _original_;
                    // Combining with a null snapshot yields the new handler itself.
                    _changed_ = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Combine(_comparand_, value);
                    _original_ = System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref propertyChanged, _changed_, _comparand_);
                }
                while ((object)_original_ != (object)_comparand_);
            }

            [MethodImpl(MethodImplOptions.NoInlining)]
            remove
            {
                System.ComponentModel.PropertyChangedEventHandler _original_; System.ComponentModel.PropertyChangedEventHandler _comparand_; System.ComponentModel.PropertyChangedEventHandler _changed_;

                _original_ = propertyChanged;
                do
                {
                    _comparand_ = _original_;
                    // Delegate.Remove drops the last matching occurrence; removing the only
                    // handler leaves null, and removing an absent handler leaves the list
                    // unchanged.
                    _changed_ = (System.ComponentModel.PropertyChangedEventHandler)System.Delegate.Remove(_comparand_, value);
                    _original_ = System.Threading.Interlocked.CompareExchange<System.ComponentModel.PropertyChangedEventHandler>(ref propertyChanged, _changed_, _comparand_);
                }
                while ((object)_original_ != (object)_comparand_);
            }
        }
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnPropertyChanged(string propertyName)
        {
            // Reading the field once into a local means a concurrent unsubscribe cannot null it
            // between the check and the call.
            System.ComponentModel.PropertyChangedEventHandler handler = propertyChanged;
            if (handler != null)
            {
                // Handlers run synchronously on the setter's thread, after the field is already
                // updated, so a throwing handler leaves the new value in place.
                handler(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        /// <summary>
        /// Casts both arguments to string, so non-string values throw InvalidCastException; string
        /// != compares ordinally by content, and two nulls count as equal.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static bool AreStringsDifferent(object newValue, object oldValue) { return (string)(newValue) != (string)(oldValue); }
    }
}
