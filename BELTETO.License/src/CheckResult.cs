/*
 * Holds the outcome of one license check: Parser.Check sets the flags through the internal fields,
 * which are exposed as read-only properties, and also fills in the license's decoded fields. When
 * a code fails the length or checksum test, only isValid is set (to false) and every other member
 * keeps its default, so callers read isValid first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace BELTETO.License
{
    public class CheckResult
    {
        public bool isValid { get { return _isValid; } }
        internal bool _isValid;

        public bool badProduct { get { return _badProduct; } }
        internal bool _badProduct;

        public string product;
        public string company;

        public bool badSite { get { return _badSite; } }
        internal bool _badSite;
        public string site;

        public bool userCountOver { get { return _userCountOver; } }
        internal bool _userCountOver;
        public int userCount;

        public bool future { get { return _future; } }
        internal bool _future;

        public string startM;
        public int months;

        public DateTime expire { get { return _expire; } }
        internal DateTime _expire;
        
        public bool expired { get { return _expired; } }
        internal bool _expired;
        /// <summary>
        /// Whole days past the expiry date, set only when expired is true and otherwise left at 0.
        /// </summary>
        public int overDays;

        public string errorMsg
        {
            get
            {
                // Collects one name for each raised flag in a fixed order and joins them with
                // commas, so expired plus future gives "Expired,Future"; an invalid code gives
                // just "Invalid Code", and no flags gives an empty string.
                List<string> temp = new List<string>();
                if (!isValid) temp.Add("Invalid Code");
                if (badProduct) temp.Add("Bad Product");
                if (badSite) temp.Add("Bad Site");
                if (userCountOver) temp.Add("User Count Over");
                if (expired) temp.Add("Expired");
                if (future) temp.Add("Future");

                if (temp.Count > 0)
                {
                    return string.Join(",", temp.ToArray());
                }
                return string.Empty;
            }
        }
    }
}
