/*
 * Turns exposure values in EV into display strings, snapping each value's fractional part to a
 * step of a third or a half. Both methods split the magnitude into whole and fractional parts,
 * pick a step from the limits table and rebuild a signed value. They differ only in output:
 * decimal text, or a whole number followed by a fraction.
 */
using System;
using Quarevel.Imaging;
using Quarevel.Utils;

namespace ZaltaNix.Utils
{
    public class PhotoUtils
    {
        public static string[] GetHumanReadableEVsOld(float [] exposures)
        {
            // Entry j of equals covers fractional parts from limits[j] up to limits[j + 1]; e.g.
            // 0.45 falls in 0.41..0.58 and snaps to 0.5, while a fraction from 0.7 up rounds to
            // the next whole EV.
            float[] limits = new float[] { 0, 0.300f, 0.410f, 0.580f, 0.700f, 1.000f};
            float[] equals = new float[] {0, 0.333333f, 0.500000f, 0.666667f, 1};
            
            string[] readable = new string[exposures.Length];

            for (int i=0; i<exposures.Length;i++)
            {
                float ev = exposures[i];


                //get sign, and save it
                float magnitude = ev;
                if (magnitude < 0)
                    magnitude = -magnitude;

                //get integer
                int intEv = (int)magnitude;


                //get remainder
                float decimalPart = magnitude - intEv;
                
                //remove sign for decimal comparison
                if (decimalPart < 0)
                    decimalPart = -decimalPart;


                int j = 0;
                int index = 0;

                for (j = 0; j < 5; j++)
                {
                    if (
                        decimalPart >= limits[j] &&
                        decimalPart < limits[j + 1])
                    {
                        index = j;
                        break;
                    }
                }

                // When no interval matches, the loop runs out and a whole step up is used.
                if (j == 5)
                    index = 4;

                //get the float
                float floatEv = equals[index];


                //add integer to float
                float val = intEv + floatEv;


                //restore sign if neccessary
                if (ev < 0)
                    val = -val;


                //ignore integer decimals
                int roundedVal = (int)Math.Round(val, 3);


                // Hundredths of the snapped fraction choose the format: 0 prints no decimals, 50
                // prints one, anything else two. E.g. 1.45 snaps to 1.5, giving 50 and "+1.5";
                // 1.35 snaps to 1.333333, giving 33 and "+1.33".
                int mod100 = (int)(Math.Abs((Math.Round(val, 3) - roundedVal) * 100));


                //get string format:
                //0        --> "{0:F0}"
                //0.5    --> "{0:F1}"
                //else    --> "{0:F2}"
                string format = "{0:F2}";
                string sign = "";

                if (mod100 == 0)
                    format = "{0:F0}";
                else if (mod100 == 50)
                    format = "{0:F1}";

                // Only positive values get an explicit plus; negatives carry their minus from the
                // number itself, and zero has no sign.
                if (ev > 0)
                    sign = "+";

                format = sign + format;

                readable[i] = string.Format(format, val);
            }

            return readable;

        }

        public static string[] GetHumanReadableEVsIntermediate(float[] exposures)
        {
            float[] limits = new float[] { 0, 0.300f, 0.410f, 0.580f, 0.700f, 1.000f };
            float[] equals = new float[] { 0, 0.333333f, 0.500000f, 0.666667f, 1 };

            string[] readable = new string[exposures.Length];

            for (int i = 0; i < exposures.Length; i++)
            {
                float ev = exposures[i];



                //get sign, and save it
                float magnitude = ev;
                if (magnitude < 0)
                    magnitude = -magnitude;

                //get integer
                int intEv = (int)magnitude;


                //get remainder
                float decimalPart = magnitude - intEv;

                //remove sign for decimal comparison
                if (decimalPart < 0)
                    decimalPart = -decimalPart;


                int j = 0;
                int index = 0;

                for (j = 0; j < 5; j++)
                {
                    if (
                        decimalPart >= limits[j] &&
                        decimalPart < limits[j + 1])
                    {
                        index = j;
                        break;
                    }
                }

                if (j == 5)
                    index = 4;

                //get the float
                float floatEv = equals[index];


                //add integer to float
                float val = intEv + floatEv;


                //restore sign if neccessary
                if (ev < 0)
                    val = -val;


                // Re-read from the signed value, so the whole part keeps its minus for magnitudes
                // of 1 or more.
                intEv = (int)val;

                string sign = "";

                if (val > 0)
                    sign = "+";
                else if (val < 0 && intEv == 0)
                    sign = "-";


                string whole = string.Format("{0}", intEv);

                // A zero whole part is blanked when a fraction follows; -1.45 gives "-1 1/2" and
                // 1.35 gives "+1 1/3".
                if (intEv == 0 && (index > 0 && index < 4))
                    whole = " ";

                string frac = "";
                if (index == 1)
                    frac = " 1/3";
                else if (index == 2)
                    frac = " 1/2";
                else if (index == 3)
                    frac = " 2/3";


                readable[i] = string.Format("{0}{1}{2}", sign, whole, frac);

            }

            return readable;

        }

    }
}
