/*
 * Holds a float and formats it as a signed value with two decimals, snapping the fractional part
 * to the nearest of 0, 1/3, 1/2, 2/3 or a whole step. ToString strips the sign, snaps the
 * magnitude, restores the sign, and prefixes "+" to results above 0.001, so zero prints without a
 * sign.
 */
using System;

namespace ZaltaNix
{
    internal struct EVField
    {
        float value;
        public override string ToString()
        {
            Int32 i = (Int32)value;
            float fi = (float)i;
            float fraction = value - fi;

            if (fraction < 0.0)
            { 
                fraction = -fraction;
            }

            float newVal = value;
            if (Math.Abs(fraction) > 0.001f)
            {
                if (newVal < 0) newVal = -newVal;
                if (fi < 0) fi = -fi;

                // Thresholds sit midway between the snap points: 1.3 has fraction 0.3, which is
                // below 2/5, so it becomes 1.333 and prints "+1.33", while 2.9 rounds up to
                // "+3.00".
                if (fraction > 0.0f && fraction < ( 1F / 6F) )
                    newVal = fi;
                else 
                    if (fraction < ( 2F / 5F) )
                        newVal = fi + (1F / 3F);
                    else
                        if (fraction < ( 3F / 5F) )
                            newVal = fi + (1F / 2F);
                        else 
                            if (fraction < ( 5F / 6F) )
                                newVal = fi + (2F / 3F);
                            else
                                newVal = (fi+1);
                if ((value-fi) < 0)
                    newVal = -newVal;
            }

            if (newVal > (float).001)
            {
                return "+" + newVal.ToString("0.00");
            }

            return newVal.ToString("0.00");
        }

        public EVField(float evValue)
        {
            value = evValue;
        }

        public float GetValue()
        {
            return value;
        }
    }
}
