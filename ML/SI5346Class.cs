using System;
using System.Collections.Generic;
using System.Globalization;

namespace ML
{
    public static partial class SI5346Class
    {
        public const bool NeedsFullSilabHardReset = true;

        public static string RootClockPath
        {
            get { return pRootClockPath; }
            set { pRootClockPath = value; }
        }

        

        public static double dec2frac(this decimal dbl)
        {
            var doub = dbl;
            double wholenum = System.Convert.ToInt32(System.Math.Truncate(doub));
            string str = doub.ToString(CultureInfo.InvariantCulture);
            str = str.Contains(".") ? str.Substring(str.IndexOf('.') + 1) : "";
            double dblfrac = Convert.ToDouble("0" + str);

            var x = Math.Pow(10, (double)str.Length);

            dblfrac = Math.Sign(doub) * dblfrac + (wholenum * x);

            return dblfrac;
        }

        public static rat dec2rat3(double X, ushort N_Res, ushort D_res = 32)
        //A function returns rational representations emulates MATLAB "Rat" Function
        //Based on John D'Errico's Stern-Brocot Rational method
        //Xnum<--->Numerator<--->Mn and Xden<--->Denominator<--->Md'
        {
            rat rrr;
            double maxnum = Math.Pow(2, N_Res) - 1;
            double maxden = Math.Pow(2, D_res) - 1;

            List<double> a = new List<double>();
            List<double> p = new List<double>();
            List<double> q = new List<double>();
            List<double> err = new List<double>();
            if (Math.Floor(X) == X)
            {
                rrr.Xden = 1;
                rrr.Xnum = Convert.ToInt64(X);
                return rrr;
            }
            else if (X <= 0)
            {
                rrr.Xnum = 0;
                rrr.Xden = 1;
                return rrr;
            }

            a.Add(X);
            a.Add(X);
            p.Add(0);
            p.Add(1);
            q.Add(1);
            q.Add(1);

            int n = 1;
            double targetTol = Math.Pow(10, -20);
            err.Add(1);
            err.Add(1);
            while (err[n] > targetTol)
            {
                a.Add(1 / (a[n] - Math.Floor(a[n])));
                double buff1 = p[n] * Math.Floor(a[n + 1]) + p[n - 1];
                double buff2 = Math.Round(X * buff1);
                if (buff1> maxden || buff2 > maxnum)
                    break;
                p.Add(p[n] * Math.Floor(a[n + 1]) + p[n - 1]);
                q.Add(Math.Round(X * p[n + 1]));
                err.Add(Math.Abs(X - (q[n + 1]) / (p[n + 1])));
                n++;
            }

            rrr.Xden = Convert.ToInt64(p[n]);
            rrr.Xnum = Convert.ToInt64(q[n]);

            return rrr;
        }
        
        public static rat dec2rat2(decimal X, ushort N_Res, ushort D_res = 32, decimal targetTol = 0.00000000000000000001m)
        // A function which emulates MATLAB "Rat" Function
        //Based on John D'Errico's Stern-Brocot Rational method
        //Xnum<--->Numerator<--->Mn and Xden<--->Denominator<--->Md
        {
            rat rrr;
            if (X <= decimal.Zero)
            {
                rrr.Xnum = 0;
                rrr.Xden = 1;
                return rrr;
            }

            decimal maxnum = (1L << N_Res) - 1L;
            decimal maxden = (1L << D_res) - 1L;

            decimal mind = Math.Max(decimal.One / Math.Min(maxden, maxnum), targetTol);
            if (X - Math.Floor(X) < mind)
            {
                rrr.Xden = 1;
                rrr.Xnum = (long)X;
                return rrr;
            }

            decimal a = X;
            decimal buff;
            decimal den = 1;
            decimal prevDen = 0;
            decimal num = Decimal.One;
            decimal err = Decimal.One;

            while (err > targetTol)
            {
                buff = a;
                a = 1 / (buff - Math.Floor(buff));
                decimal buff1 = den * Math.Floor(a) + prevDen;

                if (buff1 > maxden )
                    break;

                decimal buff2 = Math.Round(X * buff1);
                if ( buff2 > maxnum)
                    break;

                prevDen = den;
                den = buff1;

                num = buff2;
                err = Math.Abs(X - num / den);
            }

            rrr.Xden = (long)den;
            rrr.Xnum = (long)num;

            return rrr;
        }

        public static void CalculateOutput(ref double Fin_Bert, ref double Fout_BERT, ref double Fin_DSO, ref double Fout_DSO, ref List<ushort> registers, ref List<ushort> data, Si5436Mode Mode, bool isUsing4006_BW50 = false, SiPLLsToReset PLLsToSoftReset = SiPLLsToReset.PLL_A_BERT)
        {
            decimal Fin_Bert1=(decimal)Fin_Bert;
            decimal Fout_BERT1 = (decimal)Fout_BERT;
            decimal Fin_DSO1 = (decimal)Fin_DSO;
            decimal Fout_DSO1 = (decimal)Fout_DSO;
            CalculateOutput(ref Fin_Bert1, ref Fout_BERT1,ref Fin_DSO1, ref Fout_DSO1, ref registers, ref data, Mode, isUsing4006_BW50, PLLsToSoftReset);
            Fin_Bert=(double)Fin_Bert1;
            Fout_BERT = (double)Fout_BERT1;
            Fin_DSO = (double)Fin_DSO1;
            Fout_DSO = (double)Fout_DSO1;
        }

        
    }
}
