using System;
using System.Collections.Generic;

namespace SMTest
{
    public class Helper
    {
        /// <summary>
        /// Scales the negative and positive numbers in array to fit -1...1 while maintaining ratio between numbers.
        /// </summary>
        /// <param name="Values">Load this with an array of doubles.</param>
        public static double[] Clarify(double[] Values)
        {
            double[] outputdoubles = new double[Values.Length];

            double Nbigger = Array.FindAll(Values, delegate(double d) { return d > 0; }).Length;
            double Nsmaller = Array.FindAll(Values, delegate(double d) { return d < 0; }).Length;
            double[] Sorted = new double[Values.Length];
            Values.CopyTo(Sorted, 0);

            Array.Sort(Sorted);

            for (int i = 0; i < Values.Length; i++)
            {
                bool notfound = true;
                int ii = Sorted.Length - 1;
                int NbefThisOne = 0;
                // The scan keeps going after a match, so for duplicate values the last match,
                // which is the lowest sorted index, sets the result.
                while (notfound && (ii > -1))
                {
                    if (Values[i] == Sorted[ii])
                    {
                        if (Values[i] > 0)
                        {
                            outputdoubles[i] = 1 - (1 / Nbigger) * NbefThisOne;
                        }

                        if (Values[i] < 0)
                        {
                            // Here ii is the position in the ascending sort, which counts from the
                            // most negative value.
                            outputdoubles[i] = -1 + (1 / Nsmaller) * (ii);
                        }
                    }
                    ii--;
                    NbefThisOne++;
                }
            }

            return outputdoubles;
        }

        /// <summary>
        /// Returns the average difference between index i of the array of double to index i of the clarified array of doubles expected to be the output of Clarify(double[] Values) static method.
        /// </summary>
        /// <returns>A value that is between 0 and 1 where 1.0 is 100% certanity.</returns>
        public static double AverageCertanity(double[] Values, double[] Clarified)
        {
            double difftotal = 0;
            for (int i = 0; i < Values.Length; i++)
            {
                if (Values[i] > Clarified[i])
                    difftotal += Values[i] - Clarified[i];

                if (Values[i] < Clarified[i])
                    difftotal += Clarified[i] - Values[i];
            }
            double certanity = 1 - (difftotal / Values.Length);

            return certanity;
        }
    }
}
