using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Sellano.vAnalytics.Collector
{
    /// <summary>
    /// Comparison of a column with a value, in a delta query's where clause.
    /// </summary>
    public enum RelationalOperator
    {
        Smaller,
        SmallerOrEqual,
        Greater,
        GreaterOrEqual
    }

    /// <summary>
    /// Joins two comparisons of a delta query's where clause.
    /// </summary>
    public enum ConditionalOperator
    {
        Or
    }

    /// <summary>
    /// A column named in a delta query's where clause.
    /// </summary>
    public class Identifier
    {
        public Identifier(string name)
        {
            Name = name;
        }

        public string Name { get; private set; }

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>
    /// The where clause of a delta query: comparisons of a column with a value, joined by
    /// conditional operators. ToString renders it for the database collector's SQL, e.g.
    /// "Id &gt;= 501", or "(EndTime &gt; '05/01/24 10:00:00.000' OR Id &gt; 500)" when it has more
    /// than one part, so that a condition appended with "and" applies to the whole clause. Dates
    /// are quoted in the format given to SetDateTimeFormat, which ApplyFormats hands to every
    /// comparison; numbers are written as they are.
    /// </summary>
    public class DeltaCustom
    {
        private string _dateTimeFormat = "yyyy-MM-dd HH:mm:ss";

        public DeltaCustom(IEnumerable<Expression> expressions)
        {
            Expressions = expressions.ToList();
        }

        public IList<Expression> Expressions { get; private set; }

        public DeltaCustom SetDateTimeFormat(string dateTimeFormat)
        {
            _dateTimeFormat = dateTimeFormat;
            return this;
        }

        public DeltaCustom ApplyFormats()
        {
            foreach (var expression in Expressions)
            {
                expression.DateTimeFormat = _dateTimeFormat;
            }
            return this;
        }

        public override string ToString()
        {
            var clause = string.Join(" ", Expressions.Select(e => e.ToString()));
            return Expressions.Count > 1 ? "(" + clause + ")" : clause;
        }

        /// <summary>
        /// Either a comparison "column operator value" or a conditional operator between two
        /// comparisons.
        /// </summary>
        public class Expression
        {
            private readonly Identifier _identifier;
            private readonly RelationalOperator _relationalOperator;
            private readonly object _value;
            private readonly ConditionalOperator? _conditionalOperator;

            public Expression(Identifier identifier, RelationalOperator relationalOperator, object value)
            {
                _identifier = identifier;
                _relationalOperator = relationalOperator;
                _value = value;
            }

            public Expression(ConditionalOperator conditionalOperator)
            {
                _conditionalOperator = conditionalOperator;
            }

            /// <summary>
            /// The format a DateTime value is written in; set by DeltaCustom.ApplyFormats.
            /// </summary>
            public string DateTimeFormat { get; set; }

            public override string ToString()
            {
                if (_conditionalOperator.HasValue)
                {
                    return _conditionalOperator.Value.ToString().ToUpperInvariant();
                }
                return string.Format("{0} {1} {2}", _identifier, OperatorText(_relationalOperator), ValueText());
            }

            private string ValueText()
            {
                if (_value is DateTime)
                {
                    return "'" + ((DateTime)_value).ToString(DateTimeFormat, CultureInfo.InvariantCulture) + "'";
                }
                return Convert.ToString(_value, CultureInfo.InvariantCulture);
            }

            private static string OperatorText(RelationalOperator relationalOperator)
            {
                switch (relationalOperator)
                {
                    case RelationalOperator.Smaller:
                        return "<";
                    case RelationalOperator.SmallerOrEqual:
                        return "<=";
                    case RelationalOperator.Greater:
                        return ">";
                    default:
                        return ">=";
                }
            }
        }
    }
}
