/*
 * Turns the point list stored in an event's memo text into control coordinates. Parse scales each
 * point from a source frame (704×480 unless given) to the target control size. It stores the
 * results as underscore-terminated strings in X and Y, with the point count in PointCount. Parse
 * does not use ShowEndTime or EventTime.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace PlayBack.Define
{
    public class IVSData
    {
        public DateTime ShowEndTime { get; set; }
        public string DBRawMemo { get; set; }
        public DateTime EventTime { get; set; }
        public int PointCount { get; set; }
        public string X { get; set; }
        public string Y { get; set; }

        /// <summary>
        /// Scale factors are target size over source size. With ocx_w 1408 and ocx_h 960 against
        /// the default 704×480, both factors are 2. The memo line "Point: 100,50 200,60" then
        /// yields x values 200 and 400 and y values 100 and 120. X becomes "200_400_", Y becomes
        /// "100_120_" and PointCount becomes 2.
        /// </summary>
        public void Parse(double ocx_w, double ocx_h, double ivs_w = 704, double ivs_h = 480)
        {
            double zoom_x = ocx_w / ivs_w;
            double zoom_y = ocx_h / ivs_h;

            // Lines must be separated by CRLF; a memo that uses bare LF is treated as a single
            // line.
            var lines = DBRawMemo.Split(new string[] { "\r\n" }, StringSplitOptions.None);
            List<string> xplace = new List<string>();
            List<string> yplace = new List<string>();
            foreach (string line in lines)
            {
                var results = line.Split(new string[] { ":" }, StringSplitOptions.None);
                // Only lines with exactly one colon and the key "Point" are used. A line with a
                // second colon splits into three parts and is skipped.
                if (results.Length == 2 && results[0] == "Point")
                {
                    var result = results[1].Split(new string[] { " " }, StringSplitOptions.None);
                    foreach (string str in result)
                    {
                        // Repeated or leading spaces produce empty tokens, which are skipped here.
                        if (!string.IsNullOrEmpty(str))
                        {
                            var r = str.Split(new string[] { "," }, StringSplitOptions.None);
                            int tmpx = -1;
                            int tmpy = -1;
                            // X and Y halves are parsed independently. A non-numeric half drops
                            // only that coordinate, which later makes the two lists differ in
                            // length.
                            if (int.TryParse(r[0], out tmpx))
                            {
                                double tmpxx;
                                tmpxx = tmpx * zoom_x;
                                // The cast truncates toward zero, so 3.7 becomes 3 and -3.7
                                // becomes -3.
                                int outpx = (int)(tmpxx);
                                xplace.Add(outpx.ToString());
                            }
                            if (int.TryParse(r[1], out tmpy))
                            {
                                double tmpxx;
                                tmpxx = tmpy * zoom_y;
                                int outpy = (int)(tmpxx);
                                yplace.Add(outpy.ToString());
                            }
                        }
                    }
                }
            }

            // When the lists differ in length, the method returns early and leaves PointCount, X
            // and Y as they were.
            if ( xplace.Count != yplace.Count )
            {
                Trace.WriteLine("");
                return;
            }
            
            PointCount = xplace.Count;
            foreach (string t in xplace)
            {
                // Concatenation treats the initial null of X as empty. Every value, including the
                // last, is followed by "_".
                X += t + "_";
            }
            foreach (string t in yplace)
            {
                Y += t + "_";
            }
        }
    }
}
