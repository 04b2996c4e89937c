using System;

namespace TrackIt.Core.DataAccess
{
    /// <summary>
    /// A value read from the database, whatever type the database gave it.
    /// </summary>
    public class DialectIndependentObject
    {
        private readonly object _value;

        public DialectIndependentObject(object value)
        {
            _value = value;
        }

        public string AsString
        {
            get { return _value == DBNull.Value ? null : Convert.ToString(_value); }
        }

        public static explicit operator int(DialectIndependentObject value)
        {
            return Convert.ToInt32(value._value);
        }
    }
}
