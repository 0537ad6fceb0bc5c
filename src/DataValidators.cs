/*
 * Format checks on identifier strings and string lengths; the digit checks return false for
 * non-digit characters instead of throwing.
 */
using System;
using System.Linq;

namespace WelleVia
{
    internal static class DataValidators
    {
        public static bool IsValidIHI(string IHI)
        { 
            // The value needs sixteen characters, all decimal digits, and the fixed six-digit
            // prefix. The parsed array is thrown away because parsing is only there to reject
            // non-digits.
            if (IHI.Length != 16)
                return false;
            try
            {
                IHI.Select(x => int.Parse(x.ToString())).ToArray();
            }
            catch
            {
                return false;
            }
            return IHI.StartsWith("800360");
        }

        public static bool IsValidMedicareNum(string MedicareNum)
        {
            int[] Weights = { 1, 3, 7, 9, 1, 3, 7, 9 };

            try
            {
                if (MedicareNum.Length != 11)
                    return false;
                
                int[] Num = MedicareNum.Select(x => int.Parse(x.ToString())).ToArray(); 

                int sum = 0;
                // The weights 1,3,7,9 repeat over the first eight digits, and the sum modulo 10
                // must equal the ninth digit. For example, 12345678 sums to 208, so the ninth
                // digit must be 8. The last two digits are only checked for being digits, and a
                // null string is caught and gives false.
                for (int i = 0; i <= 7; i++)
                    sum += Weights[i] * Num[i];

                return (sum % 10) == Num[8];
            }
            catch
            {
                return false;
            }
        }

        public static bool CheckLength(string str, int len)
        {
            // The limit is inclusive, so "abc" passes with len 3.
            return str.Length <= len;
        }
    }
}
