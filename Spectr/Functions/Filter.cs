/*
 * Loads a cascade of second-order filter sections from a text file and runs signals through it one
 * sample at a time. The constructor parses the file once: it reads the section count, then that
 * many coefficient rows, then that many scale values. On success it creates one state record per
 * section. Apply clears every state, then passes each sample through the sections in file order,
 * each section's output feeding the next, so one call's result never depends on an earlier call.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using Serilog;

namespace Spectr.Functions
{
    public class Filter
    {
        /// <summary>
        /// Parse matches file lines against these prefixes with StartsWith, looking for them in
        /// this order: count, coefficient rows, scale values.
        /// </summary>
        private const string NumOfSection = "% Number of Sections  :";
        private const string FilterCoefPrefix = "SOS matrix:";
        private const string FilterScalePrefix = "Scale Values:";
        /// <summary>
        /// Holds one coefficient set per section, in file order; index i pairs with _states[i].
        /// </summary>
        private readonly List<TFilterSectionAB> _coefs = new();

        private readonly string _fileName;
        private readonly List<TFilterSectionXY> _states = new();

        public Filter(string fileName)
        {
            _fileName = fileName;
            // If parsing fails, both lists stay empty and Apply then writes 0.0 for every sample,
            // because CalculateFilter returns its starting value when there are no sections.
            Compile();
        }

        /// <summary>
        /// States are only created when parsing succeeds, and a failed parse drops the rows it
        /// already added, so the two lists always have equal length.
        /// </summary>
        private void Compile()
        {
            if (!Parse(_fileName, _coefs))
            {
                _coefs.Clear();
                return;
            }
            for (var i = 0; i < _coefs.Count; i++)
            {
                _states.Add(new TFilterSectionXY());
            }
        }

        /// <summary>
        /// filtered must be at least as long as signal. Each output index is written only after
        /// signal[i] is read, so one array can be passed for both and is filtered in place.
        /// </summary>
        public void Apply(double[] filtered, double[] signal)
        {
            ResetState(_states);
            for (var i = 0; i < signal.Length; i++)
            {
                filtered[i] = CalculateFilter(signal[i], _coefs, _states);
            }
        }

        private static void ResetState(List<TFilterSectionXY> state)
        {
            foreach (var item in state)
            {
                item.Xk1 = 0.0;
                item.Xk2 = 0.0;
                item.Yk1 = 0.0;
                item.Yk2 = 0.0;
            }
        }

        private static double CalculateFilter(double source, List<TFilterSectionAB> coef, List<TFilterSectionXY> state)
        {
            var res = 0.0;
            for (var i = 0; i < coef.Count; i++)
            {
                res = CalculateFilterSection(source, coef[i], state[i]);
                source = res;
            }

            return res;
        }

        /// <summary>
        /// Computes y = Gain·(A0·x + A1·x[-1] + A2·x[-2]) − B1·y[-1] − B2·y[-2], where Gain scales
        /// only the input terms. Example from zero state with Gain 0.5, A0 1, A1 2, A2 1, B1 and B2
        /// 0: input 1 gives 0.5, and a second input 1 gives 0.5·(1+2) = 1.5.
        /// </summary>
        private static double CalculateFilterSection(double value, TFilterSectionAB coef, TFilterSectionXY state)
        {
            var temp1 = coef.Gain * coef.A0 * value;
            var temp2 = coef.Gain * coef.A1 * state.Xk1;
            var temp3 = coef.Gain * coef.A2 * state.Xk2;
            var temp4 = coef.B1 * state.Yk1;
            var temp5 = coef.B2 * state.Yk2;
            var res = temp1 + temp2 + temp3 - temp4 - temp5;
            // Shifts the history oldest first; writing Xk1 before Xk2 would copy the new sample
            // into both slots.
            state.Xk2 = state.Xk1;
            state.Xk1 = value;
            state.Yk2 = state.Yk1;
            state.Yk1 = res;
            return res;
        }

        /// <summary>
        /// Reads the file in one forward pass, so each search starts where the previous one stopped
        /// and the header, matrix and scale sections must appear in that order. On failure it
        /// returns false without removing rows already added.
        /// </summary>
        private static bool Parse(string fileName, List<TFilterSectionAB> coefs)
        {
            var numSectionFind = false;
            if (!File.Exists(fileName))
            {
                MessageBox.Show("Не найден файл " + fileName);
                return false;
            }

            using var reader = new StreamReader(fileName);
            var num = 0;
            string? line;
            while ((line = reader.ReadLine()) != null)
            {
                if (!line.StartsWith(NumOfSection)) continue;
                // The trimmed text after the prefix must convert to an integer; otherwise the
                // error is logged and the search goes on to a later header line. A count of zero
                // or less succeeds with no sections.
                line = line.Substring(NumOfSection.Length, line.Length - NumOfSection.Length).Trim();
                try
                {
                    num = Convert.ToInt32(line);
                    numSectionFind = true;
                    break;
                }
                catch (Exception e)
                {
                    Log.Error(e.ToString());
                }
            }

            if (!numSectionFind)
                return false;


            var matrixCoefFound = false;
            while ((line = reader.ReadLine()) != null)
            {
                if (!line.StartsWith(FilterCoefPrefix)) continue;
                matrixCoefFound = true;
                break;
            }

            if (!matrixCoefFound)
            {
                return false;
            }

            // A file that ends early gives a null line here, which fails the parse.
            for (var i = 0; i < num; i++)
            {
                line = reader.ReadLine();
                // The num rows must follow the matrix header directly; one unreadable row stops
                // the parse.
                var coef = line == null ? null : ParseCoef(line);
                if (coef == null)
                    return false;

                coefs.Add(coef);
            }

            matrixCoefFound = false;
            while ((line = reader.ReadLine()) != null)
            {
                if (!line.StartsWith(FilterScalePrefix)) continue;
                matrixCoefFound = true;
                break;
            }

            if (!matrixCoefFound)
                return false;

            // Scale values come from the lines right after their header and are assigned to
            // sections in row order.
            for (var i = 0; i < num; i++)
            {
                line = reader.ReadLine();
                try
                {
                    coefs[i].Gain = StringUtils.StringToFloat(line);
                }
                catch (Exception e1)
                {
                    Log.Error(e1.ToString());
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Reads A0, A1, A2, a skipped fourth field, B1 and B2. Each field is the token
        /// StringUtils.FindNumber returns from pos, and pos then advances by its length. A
        /// conversion failure is logged and returns null.
        /// </summary>
        private static TFilterSectionAB? ParseCoef(string strLine)
        {
            var c = new TFilterSectionAB();
            var pos = 0;
            var str = StringUtils.FindNumber(strLine, pos);

            try
            {
                c.A0 = StringUtils.StringToFloat(str);
            }
            catch (Exception e1)
            {
                Log.Error(e1.ToString());
                return null;
            }

            pos += str.Length;
            // Skips the spaces between fields. A row that ends early leaves an empty field, which
            // fails to parse.
            for (; pos < strLine.Length && strLine.Substring(pos, 1) == " "; pos++)
            {
            }

            str = StringUtils.FindNumber(strLine, pos);
            try
            {
                c.A1 = StringUtils.StringToFloat(str);
            }
            catch (Exception e1)
            {
                Log.Error(e1.ToString());
                return null;
            }

            pos += str.Length;
            for (; pos < strLine.Length && strLine.Substring(pos, 1) == " "; pos++)
            {
            }

            str = StringUtils.FindNumber(strLine, pos);
            try
            {
                c.A2 = StringUtils.StringToFloat(str);
            }
            catch (Exception e1)
            {
                Log.Error(e1.ToString());
                return null;
            }

            pos += str.Length;
            for (; pos < strLine.Length && strLine.Substring(pos, 1) == " "; pos++)
            {
            }

            str = StringUtils.FindNumber(strLine, pos);
            pos += str.Length;
            for (; pos < strLine.Length && strLine.Substring(pos, 1) == " "; pos++)
            {
            }

            str = StringUtils.FindNumber(strLine, pos);
            try
            {
                c.B1 = StringUtils.StringToFloat(str);
            }
            catch (Exception e1)
            {
                Log.Error(e1.ToString());
                return null;
            }

            pos += str.Length;
            for (; pos < strLine.Length && strLine.Substring(pos, 1) == " "; pos++)
            {
            }

            // The last field is the whole remainder of the line, so any text after B2 is passed to
            // StringToFloat with it.
            str = strLine.Substring(pos, strLine.Length - pos);
            try
            {
                c.B2 = StringUtils.StringToFloat(str);
            }
            catch (Exception e1)
            {
                Log.Error(e1.ToString());
                return null;
            }

            return c;
        }

        private class TFilterSectionAB
        {
            public double A0;
            public double A1;
            public double A2;
            public double B1;
            public double B2;
            public double Gain;
        }

        /// <summary>
        /// Holds the last two inputs (Xk1 newest) and last two outputs of one section, updated on
        /// every sample.
        /// </summary>
        private class TFilterSectionXY
        {
            public double Xk1;
            public double Xk2;
            public double Yk1;
            public double Yk2;
        }
    }
}
