/*
 * Builds the client assessment part of a Speechmap argument string: an optional age in months,
 * then left and right audiometry, each rendered by Audiometry.generate. The nested Age type keeps
 * a single month count. Assessment only writes a side's block when that side appears in the list
 * passed to generate.
 */
using System;
using System.Collections.Generic;
using Gallavia.Audiometry;

namespace Gallavia.Speechmap
{
    public class Assessment
    {
        private Age _age;
        private Audiometry _left;
        private Audiometry _right;

        /// <summary>
        /// Factory that forwards every argument unchanged to the Audiometry constructor; only
        /// hlCurve is required.
        /// </summary>
        public static Audiometry Audiometry
            (
              ICurve hlCurve
            , ICurve bcCurve = null
            , ICurve uclCurve = null
            , RECD recd = null
            , ICurve nhlehl = null
            , ICurve splthreshold = null
            , ICurve splucl = null
            )
        {
            return new Audiometry(hlCurve,bcCurve,uclCurve, recd,nhlehl,splthreshold,splucl);
        }
        /// <summary>
        /// Output order follows the order of _sides, not left then right. A side listed twice is
        /// written twice, and keys other than "left" or "right" add nothing.
        /// </summary>
        public string generate(IAudiogramAdapter audiogramAdapter, List<ISide> _sides)
        {
            String s = "";
            s += _age == null? "" : String.Format(" -age {0}",_age.generate());
            foreach (var side in _sides)
            {
                if (side.key == "left")
                {
                    s += _left == null ? "" : String.Format(" {0}", _left.generate(side, audiogramAdapter));
                }
                if (side.key == "right")
                {
                    s += _right == null ? "" : String.Format(" {0}", _right.generate(side, audiogramAdapter));
                }
            }
            return s;
        }

        public Assessment(Age age = null, Audiometry left = null, Audiometry right = null)
        {
            _age = age;
            _left = left;
            _right = right;
        }

        public Audiometry LeftAudiometry                          {get {return _left;}}
        public Audiometry RightAudiometry                         {get {return _right;}}

        public Age ClientAge                                       { get {return _age;}}


        public class Age
        {
            int _months;

            public static Age Years(int years)
            {
                // Stores years as months, so Years(2) keeps 24 and generate later writes "24".
                return new  Age(years*12);   
            }
            public static Age Months(int months)
            {
                return new  Age(months); 
            }
            public string generate()
            {
                return _months.ToString();
            }
            private Age(int months)
            {
                _months = months;
            }
            /// <summary>
            /// The division is integer before the decimal cast, so the value truncates: 23 months
            /// gives 1, not 2.
            /// </summary>
            public int AgeYears                     {get{return (int)Math.Round((decimal)(_months / 12),0);}}
            public int AgeMonths                    {get{return _months;}}
        }
    }
}
