// Stand-in for the maker's common library GALRIRIX.Common: Russian_numeral, the form of a noun
// that agrees with a number ("1 карту", "2 карты", "5 карт").
using System;

namespace GALRIRIX.Common
{
    public class Russian_numeral
    {
        private readonly string one;
        private readonly string few;
        private readonly string many;

        /// <param name="one">form for 1, 21, 31, ...</param>
        /// <param name="few">form for 2-4, 22-24, ...</param>
        /// <param name="many">form for 0, 5-20, 25-30, ...</param>
        public Russian_numeral(string one, string few, string many)
        {
            this.one = one;
            this.few = few;
            this.many = many;
        }

        public string numeral(int n)
        {
            long a = Math.Abs((long)n);
            long n10 = a % 10;
            long n100 = a % 100;
            if (n10 == 1 && n100 != 11)
                return one;
            if (n10 >= 2 && n10 <= 4 && (n100 < 12 || n100 > 14))
                return few;
            return many;
        }
    }
}
