using System;
using System.ComponentModel;
namespace Talrelia.Modules.PersonRegistrationModule
{
    public static class SortHelpers
    {
        /// <summary>
        /// CALSupport17
        /// Term - Alphanumeric: an alphanumeric string includes strings such as 61, 'fourty' and 'qwert3'.
        /// Approach: First define an alphanumeric compare that will be tolerant of non matching types.
        /// The comparison will break the incoming strings into numeric or alpha parts and will alternate between
        /// the two types of strings for the duration of the strings (i.e. comparison enumerator)
        /// If the string in question does not hold a number at any point, then it will be simply sorted as text.
        /// If a number is found in both parts then the numbers will subtract to detect which number is greater.
        /// @pre P: processing types may not be empty
        /// @post P: calculation of positive int (a+)
        /// @post N: calculation of negative int (a-)
        /// @post E: calculation of complete matching strings. (a0)
        /// </summary>
        public static int AlphanumericCompare(object x, object y)
        {
            string strLhs = x as string;
            string strRhs = y as string;
            if (string.IsNullOrEmpty(strLhs) && string.IsNullOrEmpty(strRhs))
            {
                return 0;
            }
            if (string.IsNullOrEmpty(strLhs))
            {
                return 1;
            }
            if (string.IsNullOrEmpty(strRhs))
            {
                return -1;
            }
            int lengthLhs = strLhs.Length;
            int lengthRhs = strRhs.Length;
            int indexLhs = 0;
            int indexRhs = 0;
            try
            {
                while (indexLhs < lengthLhs && indexRhs < lengthRhs)
                {
                    char charLhs = strLhs[indexLhs];
                    char charRhs = strRhs[indexRhs];
                    char[] processingLhs = new char[lengthLhs];
                    int processLengthLhs = 0;
                    char[] processingRhs = new char[lengthRhs];
                    int processLengthRhs = 0;
                    do
                    {
                        processingLhs[processLengthLhs++] = charLhs;
                        indexLhs++;
                        if (indexLhs >= lengthLhs) break;
                        charLhs = strLhs[indexLhs];
                    } while (char.IsDigit(charLhs) == char.IsDigit(processingLhs[0]));

                    do
                    {
                        processingRhs[processLengthRhs++] = charRhs;
                        indexRhs++;
                        if (indexRhs >= lengthRhs) break;
                        charRhs = strRhs[indexRhs];
                    } while (char.IsDigit(charRhs) == char.IsDigit(processingRhs[0]));
                    string aLhs = new string(processingLhs);
                    string bRhs = new string(processingRhs);
                    int resultAB;
                    if (char.IsDigit(processingLhs[0]) && char.IsDigit(processingRhs[0]))
                    {
                        double resPLhs;
                        double resPRhs;
                        if (double.TryParse(aLhs, out resPLhs) && double.TryParse(bRhs, out resPRhs))
                        {
                            resultAB = resPLhs.CompareTo(resPRhs);
                        }
                        else
                        {
                            resultAB = aLhs.CompareTo(bRhs);
                        }
                    }
                    else
                    {
                        resultAB = aLhs.CompareTo(bRhs);
                    }
                    if (resultAB != 0)
                    {
                        return resultAB;
                    }
                }
            }
            catch (Exception e)
            {
                Diagnostics.Log.Error("PersonRegistrationModule - SortHelper - AlphanumericCompare exception : " + e);
            }
            // Upon matching strings, sort by length (e.g. Star Trek to Star Trek Voyage)
            return lengthLhs - lengthRhs;
        }

        public static int ApplySortDirection(int value, ListSortDirection direction)
        {
            return direction == ListSortDirection.Ascending ? value : -value; 
        }
    }
}
