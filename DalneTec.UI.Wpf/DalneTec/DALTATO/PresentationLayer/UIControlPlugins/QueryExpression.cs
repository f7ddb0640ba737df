/*
 * Models one clause of a filter query (an operator joining it to earlier clauses, a source, a
 * comparison and a value) and renders it as text. Every property setter raises PropertyChanged
 * with its own name, so bound UI controls refresh. Both renderings share the same layout. The
 * second first converts the entered value from the clause's temperature unit to tenths of a degree
 * Celsius.
 */
using System;
using System.ComponentModel;
using DalneTec.DALTATO.Common;

namespace DalneTec.DALTATO.PresentationLayer.UIControlPlugins
{
    public class QueryExpression : INotifyPropertyChanged
    {
        private int _index;
        private TemperatureUnits _temperatureUnit;
        /// <summary>
        /// These defaults make a new clause render as "AND Min &gt; 0 " before the user edits
        /// anything.
        /// </summary>
        private string _conditionalOperator = "AND";
        private string _source = "Min";
        private string _condition = ">";
        private string _value = "0";

        public int Index { get => _index;
            set { _index = value;
                OnPropertyChanged("Index"); } }
        public TemperatureUnits TemperatureUnit { get => _temperatureUnit;
            set { _temperatureUnit = value;
                OnPropertyChanged("TemperatureUnit"); } }

        public String ConditionalOperator { get => _conditionalOperator;
            set { _conditionalOperator = value;
                OnPropertyChanged("ConditionalOperator"); } }
        public String Source { get => _source;
            set { _source = value;
                OnPropertyChanged("Source"); } }
        public String Condition { get => _condition;
            set { _condition = value;
                OnPropertyChanged("Condition"); } }
        public String Value { get => _value;
            set { _value = value;
                OnPropertyChanged("Value"); } }

        
        public QueryExpression(int index, TemperatureUnits temperatureUnit)
        {
            Index = index;
            TemperatureUnit = temperatureUnit;
        }


        /// <summary>
        /// Returns query expression with the value as entered.
        /// </summary>
        public override string ToString()
        {
            // Each part is followed by one space, so clauses can be concatenated directly; Value
            // is emitted unchanged, in the clause's own unit.
            return ConditionalOperator + " " + Source + " " + Condition + " " + Value + " ";
        }


        /// <summary>
        /// Returns query expression in the Decicelsius scale.
        /// </summary>
        public string ToStringInDeciCelsius()
        {
            double value = 0.0;
            // An empty or unparsable Value leaves value at 0, and the failure is not reported.
            double.TryParse(Value, out value);
            // The int cast truncates toward zero: a converted 25.37 °C becomes 253.7 and then 253,
            // while -0.55 °C becomes -5.5 and then -5.
            value = (int)(TemperatureConverter.ConvertValue(value, TemperatureUnit, TemperatureUnits.Celsius, false) * 10);

            // Because of the cast, value is a whole number and prints with no fractional part.
            return ConditionalOperator + " " + Source + " " + Condition + " " + value.ToString() + " ";
        }



        #region "INotifyPropertyChanged"

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local keeps the null check and the call on the same
            // invocation list if a handler unsubscribes in between.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null)
                handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

    }
}
