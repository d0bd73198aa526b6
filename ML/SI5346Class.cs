/*
 * Provides helpers that turn decimal and floating values into integer ratios whose numerator and
 * denominator fit given bit widths, plus a double-typed entry point for the output calculation.
 * dec2rat3 (double) and dec2rat2 (decimal) both walk the continued-fraction expansion of the input
 * and keep the last convergent within both bounds. The double CalculateOutput converts its
 * frequencies to decimal, calls the decimal overload and copies the ref results back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ML
{
    public static partial class SI5346Class
    {
        public const bool NeedsFullSilabHardReset = true;

        /// <summary>
        /// Static property, so one value is shared by every caller in the process.
        /// </summary>
        public static string RootClockPath
        {
            get { return pRootClockPath; }
            set { pRootClockPath = value; }
        }

        

        /// <summary>
        /// Scales the value to an integer by its own count of fractional digits, e.g. 3.25 gives
        /// 325 and -3.25 gives -325; a value with no fractional part comes back as its whole
        /// number.
        /// </summary>
        public static double dec2frac(this decimal dbl)
        {
            double wholenum = System.Convert.ToInt32(System.Math.Truncate(dbl));
            string str = dbl.ToString(CultureInfo.InvariantCulture);
            str = str.Contains(".") ? str.Substring(str.IndexOf('.') + 1) : "";
            // Prefixing "0" makes an empty digit string parse as 0, and "25" parse as 25, so
            // dblfrac holds the fractional digits as an integer.
            double dblfrac = Convert.ToDouble("0" + str);

            var x = Math.Pow(10, str.Length);

            dblfrac = Math.Sign(dbl) * dblfrac + (wholenum * x);

            return dblfrac;
        }

        public static rat dec2rat3(double X, ushort N_Res, ushort D_res = 32)
        //A function returns rational representations emulates MATLAB "Rat" Function
        //Based on John D'Errico's Stern-Brocot Rational method
        //Xnum<--->Numerator<--->Mn and Xden<--->Denominator<--->Md'
        {
            rat result;
            // Largest numerator and denominator that fit N_Res and D_res bits, e.g. 16 bits gives
            // 65535.
            double maxnum = Math.Pow(2, N_Res) - 1;
            double maxden = Math.Pow(2, D_res) - 1;

            List<double> a = new List<double>();
            List<double> p = new List<double>();
            List<double> q = new List<double>();
            List<double> err = new List<double>();
            // An integer, including a negative one, returns as X/1; any other non-positive value
            // returns 0/1.
            if (Math.Floor(X) == X)
            {
                result.Xden = 1;
                result.Xnum = Convert.ToInt64(X);
                return result;
            }
            else if (X <= 0)
            {
                result.Xnum = 0;
                result.Xden = 1;
                return result;
            }

            // Index 0 and 1 seed the recurrence, with denominators p as 0,1 and numerators q as
            // 1,1, so p[n+1] = p[n]*floor(a[n+1]) + p[n-1] works from the first pass.
            a.Add(X);
            a.Add(X);
            p.Add(0);
            p.Add(1);
            q.Add(1);
            q.Add(1);

            int n = 1;
            // 1e-20 is below double resolution, so the loop ends on an exact match or on the
            // bounds.
            double targetTol = Math.Pow(10, -20);
            err.Add(1);
            err.Add(1);
            while (err[n] > targetTol)
            {
                a.Add(1 / (a[n] - Math.Floor(a[n])));
                double nextDen = p[n] * Math.Floor(a[n + 1]) + p[n - 1];
                double nextNum = Math.Round(X * nextDen);
                // Tested before anything is added, so p[n] and q[n] always hold the last in-range
                // convergent.
                if (nextDen> maxden || nextNum > maxnum)
                    break;
                p.Add(p[n] * Math.Floor(a[n + 1]) + p[n - 1]);
                q.Add(Math.Round(X * p[n + 1]));
                err.Add(Math.Abs(X - (q[n + 1]) / (p[n + 1])));
                n++;
            }

            // For X = 0.75 the passes give 1/1 (error 0.25), then 3/4 (error 0).
            result.Xden = Convert.ToInt64(p[n]);
            result.Xnum = Convert.ToInt64(q[n]);

            return result;
        }
        
        public static rat dec2rat2(decimal X, ushort N_Res, ushort D_res = 32, decimal targetTol = DEFTOLERANCE)
        // A function which emulates MATLAB "Rat" Function
        //Based on John D'Errico's Stern-Brocot Rational method
        //Xnum<--->Numerator<--->Mn and Xden<--->Denominator<--->Md
        {
            rat result;
            if (X <= decimal.Zero)
            {
                result.Xnum = 0;
                result.Xden = 1;
                return result;
            }

            decimal maxnum = (1L << N_Res) - 1L;
            decimal maxden = (1L << D_res) - 1L;

            // Fractional parts below this floor count as zero, so the value is truncated to an
            // integer over 1.
            decimal mind = Math.Max(decimal.One / Math.Min(maxden, maxnum), targetTol);
            if (X - Math.Floor(X) < mind)
            {
                result.Xden = 1;
                result.Xnum = (long)X;
                return result;
            }

            decimal a = X;
            decimal den = 1;
            decimal prevDen = 0;
            decimal num = Decimal.One;
            decimal err = Decimal.One;

            // For X = 2.5 the first pass gives a = 2, den = 2, num = 5, error 0, so 5/2. If the
            // first pass breaks, 1/1 is returned.
            while (err > targetTol)
            {
                a = 1 / (a - Math.Floor(a));
                decimal nextDen = den * Math.Floor(a) + prevDen;

                if (nextDen > maxden )
                    break;

                decimal nextNum = Math.Round(X * nextDen);
                if ( nextNum > maxnum)
                    break;

                prevDen = den;
                den = nextDen;

                num = nextNum;
                err = Math.Abs(X - num / den);
            }

            result.Xden = (long)den;
            result.Xnum = (long)num;

            return result;
        }

        /// <summary>
        /// A double that cannot be cast to decimal, such as NaN or infinity, throws
        /// OverflowException before any work.
        /// </summary>
        public static void CalculateOutput(ref double Fin_Bert, ref double Fout_BERT, ref double Fin_DSO, ref double Fout_DSO, ref List<ushort> registers, ref List<ushort> data, Si5436Mode Mode, bool isUsing4006_BW50 = false, SiPLLsToReset PLLsToSoftReset = SiPLLsToReset.PLL_A_BERT)
        {
            decimal Fin_Bert1=(decimal)Fin_Bert;
            decimal Fout_BERT1 = (decimal)Fout_BERT;
            decimal Fin_DSO1 = (decimal)Fin_DSO;
            decimal Fout_DSO1 = (decimal)Fout_DSO;
            CalculateOutput(ref Fin_Bert1, ref Fout_BERT1,ref Fin_DSO1, ref Fout_DSO1, ref registers, ref data, Mode, isUsing4006_BW50, PLLsToSoftReset);
            // The decimal overload may change the frequencies through ref, and these lines carry
            // the results back as doubles.
            Fin_Bert=(double)Fin_Bert1;
            Fout_BERT = (double)Fout_BERT1;
            Fin_DSO = (double)Fin_DSO1;
            Fout_DSO = (double)Fout_DSO1;
        }

        
    }
}
