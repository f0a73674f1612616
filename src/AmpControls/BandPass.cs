/*
 * Turns a BandPassSettings into a 3-by-4 array of filter section coefficients, with one column per
 * section and rows holding a, b and c. Calculate first adjusts the requested slope and converts
 * the cutoff frequency to a clamped angle in radians per sample. It then loops over (MaxOrder + 1)
 * / 2 sections. Each pass uses two orders for a second-order section or one order for a
 * first-order section, and once the order is used up it writes a zeroth-order section. CurveType
 * chooses how each second-order damping is found, and CurveType 3 also rescales the angle from
 * lookup tables. Intermediate values are reported through Message.StringSet.
 */
using System;

namespace CobraMote.AmpControls
{
    public class BandPass
    {
        /// <summary>
        /// Formats a value for the diagnostic messages; a null argument throws
        /// NullReferenceException.
        /// </summary>
        static string Str(object o)
        {
            return o.ToString();
        }

        public double[,] Calculate(BandPassSettings settings)
        {
            // Frames per second; the defaults give 48000 / 16 = 3000. Both operands are Single, so
            // the division is done in single precision.
            Single frame_rate = settings.SampleRate / settings.BlockSize;

            /* calculate ramp coefficient */

            double sramp_rate = 1.0 - Math.Exp(-1.0f / (settings.RampTimeConstant * frame_rate));

            /* calculate hold coefficient */
            Single hold_count = settings.ClipHoldTime * frame_rate;



            /* initially, there will be more than one set of coefficients per update */
            int coefficient_sets = (settings.MaxOrder + 1) / 2;

            // With the defaults, ramp = 1 - exp(-1 / (0.075 * 3000)), which is about 0.00443, and
            // hold_count = 1 * 3000 = 3000.
            Message.StringSet("ramp = " + Str(sramp_rate));
            Message.StringSet("hold_count = " + Str(hold_count));


            // Rows are indexed by the adjusted slope (0 to 8) and columns by section number; the
            // entry gives a second-order section's damping when CurveType is 3.
            double[,] bessel_damping_modifiers = new double[9, 4] {
                {0, 0,				0,				0},
                {1, 0,				0,				0},
                {1.7320508076, 0,	0,				0},
                {1.4470803599, 0,	0,				0},
                {1.9159489237, 1.2414059301, 0,		0},
                {1.7745107195, 1.0911344114, 0,		0},
                {1.9595631418, 1.6361402521, 0.9772172032, 0},
                {1.8784433114, 1.5132682086, 0.8878963849, 0},
                {1.9763194659, 1.7869614419, 1.4067624418, 0.8158806765}
            };



            /* modifiers for computing second-order LP section break frequency */
            double[,] lp_modifiers = new double[9, 4] {
                {0, 0,           0,           0},
                {1, 0,           0,           0},
                {1.7320508076, 0, 0,			0},
                {2.5415414011, 0, 0,			0},
                {3.0232649388, 3.3893657927, 0,	0},
                {3.7778936609, 4.2610228013, 0,	0},
                {4.3360270513, 4.5664891522, 5.1491771521, 0},
                {5.0662061498, 5.3792700335, 6.0495276805, 0},
                {5.6548408694, 5.8253532155, 6.2104149036, 6.9593116508}
            };


            // Indexed by section number rather than slope, and read only for a first-order section
            // when CurveType is 3.
            double[] lp_bessel_modifiers = new double[4] { 1, 2.3221853546, 3.6467385953, 4.9717868586 };


            /* modifiers for Pi calculating damping for Bessel filter */
            double[] pi_hi_dmp_modifiers = new double[9] { 0,
                    1,
                    0.5773502692,
                    0.4030076571,
                    0.3086066999,
                    0.2496411504,
                    0.2093977333,
                    0.1802208568,
                    0.1581178777 };

            /* modifiers for second-order high pass cutoff */
            double[] hp_bessel_modifiers = new double[9] { 0,
                    1,
                    0.7344008871,
                    0.5695823537,
                    0.473055319,
                    0.4119616014,
                    0.3699052404,
                    0.3387852752,
                    0.3145032642 };

            /* modifiers for second-order high pass Q */
            double[] q_lp_bessel_modifiers = new double[9] { 0,
                    0.5773502692,
                    0.5058299712,
                    0.4124480612,
                    0.3464976033,
                    0.3008282922,
                    0.2683441713,
                    0.2443748483,
                    0.2259597827 };


            /* modifiers for higher order section Q (Pi) */
            double[,] pi_hi_dmp_modifiers2 = new double[5, 4] {
                {0, 0, 0, 0},
                {2, 0, 0, 0},
                {1.4142135624, 1.4142135624, 0, 0},
                {2, 1, 1, 0},
                {1.847759065, 0.7653668647, 1.847759065, 0.7653668647 }
            };

            Message.StringSet("type = " + Str(settings.CurveType));

            /* reform order to 1, 2, or multiple of 2 */
            int slope = settings.Slope;

            // CurveType 0 always asks for a single second-order section. CurveType 2 rounds an odd
            // slope up to even, so 3 becomes 4. Other curve types keep the requested slope.
            if (settings.CurveType == 0)
            {
                slope = 2;
            }
            else if (settings.CurveType == 2)
            {
                if ((slope % 2) != 0)
                {
                    slope++;
                }
            }


            // The clamp to 1..MaxOrder runs after the curve-type adjustment. So CurveType 0 with
            // MaxOrder 1 ends at slope 1, and a slope rounded up to even can be cut back to an odd
            // MaxOrder.
            if (slope < 1)
            {
                slope = 1;
            }

            // MaxOrder bounds every slope-indexed lookup, and those tables have rows 0 to 8. The
            // output array has four columns, so (MaxOrder + 1) / 2 must not exceed 4.
            if (slope > settings.MaxOrder)
            {
                slope = settings.MaxOrder;
            }

            /* calculate theta_b */
            double theta_b = 2.0 * Math.PI * settings.Frequency / settings.SampleRate;

            // theta_b is the cutoff in radians per sample; for example, 2π · 1000 / 48000 is about
            // 0.1309 for 1 kHz at the default rate. The same bounds are applied again after each
            // Bessel section rescaling.
            if (theta_b < 0.000000327249234748936811492229360)
            {
                theta_b = 0.000000327249234748936811492229360;
            }

            if (theta_b > 2.8797932657906435)
            {
                theta_b = 2.8797932657906435;
            }

            // Holds how much filter order is still to be emitted; each pass subtracts what its
            // section used.
            int working_order = slope;


            /* bypass mode uses second-order section as output gain stage */
            if (settings.Bypass)
            {
                // Starting at 0 makes every column a zeroth-order section, whatever the slope.
                working_order = 0;
            }

            double k = Math.Pow(10.0, 0.0);

            Message.StringSet("--------------");
            Message.StringSet("k = " + Str(k));


            int normalization = settings.Normalization;

            // Row 0 receives a, row 1 receives b and row 2 receives c, and column i holds section
            // i. Columns at or beyond (MaxOrder + 1) / 2 are never written and stay 0.
            double[,] retCoefficients = new double[3, 4];


            for (int coefficient_sets_cnt = 0; coefficient_sets_cnt < coefficient_sets; coefficient_sets_cnt++)
            {
                Message.StringSet("working_order = " + Str(working_order));


                // theta_c restarts from theta_b on every pass, so the per-section Bessel scalings
                // below never build on one another across sections.
                double theta_c = theta_b;


                /*
                 * frequency adjustments for Bessel/linear-phase
                 */
                if (settings.CurveType == 3)
                {
                    // Normalization values outside 0 to 3 leave theta_c unchanged. Cases 0, 2 and
                    // 3 multiply by the slope's modifier when LowPass is 1 and divide by it
                    // otherwise, while case 1 divides by 2π in both directions. This result is not
                    // re-clamped on the zeroth-order path.
                    switch (normalization)
                    {
                        case 0:
                            if (settings.LowPass == 1)
                            {
                                theta_c *= pi_hi_dmp_modifiers[slope];
                            }
                            else
                            {
                                theta_c /= pi_hi_dmp_modifiers[slope];
                            }
                            break;

                        case 1:
                            theta_c /= (2.0 * Math.PI);
                            break;

                        case 2:
                            if (settings.LowPass == 1)
                            {
                                theta_c *= hp_bessel_modifiers[slope];
                            }
                            else
                            {
                                theta_c /= hp_bessel_modifiers[slope];
                            }
                            break;

                        case 3:
                            if (settings.LowPass == 1)
                            {
                                theta_c *= q_lp_bessel_modifiers[slope];
                            }
                            else
                            {
                                theta_c /= q_lp_bessel_modifiers[slope];
                            }
                            break;
                    }
                }


                double a, b, c;

                /*
                Generate zeroth-order section.
                This uses a single multiplication to bring a signal to the
                appropriate state of attenuation (or gain) and then uses add/sub
                for each successive stage.
                */
                if (working_order == 0)
                {
                    Message.StringSet("zeroth-order section");
                    // A zeroth-order column is marked by c = -1, with a = 0 and b = cos(theta_c).
                    a = 0.0f;
                    b = 1.0 * Math.Cos(theta_c);
                    c = -1.0f;
                }
                else
                {
                    /* Use the bilinear transform to calculate appropriate section coefficients. */
                    if (working_order == 1)
                    {
                        Message.StringSet("first-order section");
                        /* first-order Bessel correction */
                        if (settings.CurveType == 3)
                        {
							// This table is indexed by section number. With an odd slope the
							// first-order section comes after all second-order ones; for example,
							// slope 3 puts it in column 1 and scales by 2.3221853546.
							if (settings.LowPass == 1)
							{
								theta_c *= lp_bessel_modifiers[coefficient_sets_cnt];
							}
							else
							{
								theta_c /= lp_bessel_modifiers[coefficient_sets_cnt];
							}

							// Re-clamped because the table scaling can push the angle outside the
							// bounds applied to theta_b.
							if (theta_c < 0.000000327249234748936811492229360)
							{
								theta_c = 0.000000327249234748936811492229360;
							}

							if (theta_c > 2.8797932657906435)
							{
								theta_c = 2.8797932657906435;
							}

                        }



                        // At theta_c 0.1309 this gives a = (0.99144 + 0.13053 - 1) / (0.99144 -
                        // 0.13053 - 1), which is about -0.877. c = 0 marks the column as
                        // first-order.
                        a = (Math.Cos(theta_c) + Math.Sin(theta_c) - 1) / (Math.Cos(theta_c) - Math.Sin(theta_c) - 1);
                        b = Math.Cos(theta_c);
                        c = 0;

                        // After this the order reaches 0, so any later pass writes zeroth-order
                        // sections.
                        working_order--;
                    }
                    else
                    {
                        Message.StringSet("second-order section");

                        double damping;

                        /* Bessel damping is theta-dependent */
                        if (settings.CurveType == 0)
                        {
                            // Damping is the reciprocal of QFactor; the default 0.707 gives about
                            // 1.414.
                            damping = 1.0 / settings.QFactor;
                        }
                        else if (settings.CurveType == 3)
                        {
                            // The damping for Bessel sections is read from the Bessel damping table
                            // at the same slope and section.
                            damping = bessel_damping_modifiers[slope, coefficient_sets_cnt];

                            if (settings.LowPass == 1)
                            {
                                theta_c *= lp_modifiers[slope, coefficient_sets_cnt];
                            }
                            else
                            {
                                theta_c /= lp_modifiers[slope, coefficient_sets_cnt];
                            }

                            // Clamped again for the same reason as on the first-order path.
                            if (theta_c < 0.000000327249234748936811492229360)
                            {
                                theta_c = 0.000000327249234748936811492229360;

                            }

                            if (theta_c > 2.8797932657906435)
                            {
                                theta_c = 2.8797932657906435;
                            }
                        }
                        else if ((settings.CurveType == 1) ||
                                    (settings.CurveType == 2))
                        {
                            // CurveType 2 reads row slope / 2 (0 to 4) of pi_hi_dmp_modifiers2,
                            // with the column given by the section number.
                            if (settings.CurveType == 2)
                            {
                                /* shortcut for Pi since damping is constant */
                                damping = pi_hi_dmp_modifiers2[slope / 2, coefficient_sets_cnt];
                            }
                            else
                            {
                                // For slope 4, pass 0 gives 2·sin(3π/8), about 1.848, and pass 1
                                // gives 2·sin(π/8), about 0.765. slope / 2 is an integer division,
                                // so for slope 3 only pass 0 reaches here, giving 2·sin(π/6) = 1.
                                damping = 2.0 * Math.Sin(Math.PI * (1.0 + 2.0 * ((double)(slope / 2 - 1 - coefficient_sets_cnt))) / (2.0 * (double)slope));
                            }

                        }
                        else
                        {
                            // Any CurveType outside 0 to 3 gets zero damping, which makes a = 1
                            // below (or -1 above π/2).
                            damping = 0.0;
                            Message.StringSet("low pass filter internal error!");
                        }
                        Message.StringSet(string.Format("biquad = {0}, damping = {1}", coefficient_sets_cnt, damping));

                        /* now generate lattice coefficients (same as IIR canonical filter) */
                        a = (2.0 - damping * Math.Sin(theta_c)) / (2.0 + damping * Math.Sin(theta_c));

                        /* sign of a is altered if Nyquist reached */
                        if (theta_c > (Math.PI / 2.0))
                        {
                            // Only angles above π/2 flip the sign. For example, damping 1.848 at
                            // theta_c 0.1309 gives a = (2 - 0.2412) / (2 + 0.2412), about 0.785,
                            // which stays positive.
                            a = -a;
                        }

                        b = Math.Cos(theta_c);
                        // c = 1 marks a second-order column.
                        c = 1f;

                        // Slope 4 therefore produces two second-order sections. Slope 3 leaves 1
                        // for a first-order section in the next column.
                        working_order -= 2;

                    }
                }
                Message.StringSet(string.Format("a_{0} = {1}", coefficient_sets_cnt + 1, a));


                Message.StringSet(string.Format("b_{0} = {1}", coefficient_sets_cnt + 1, b));


                Message.StringSet(string.Format("c_{0} = {1}", coefficient_sets_cnt + 1, c));

                retCoefficients[0, coefficient_sets_cnt] = a;
                retCoefficients[1, coefficient_sets_cnt] = b;
                retCoefficients[2, coefficient_sets_cnt] = c;




            }

            // The whole 3-by-4 array is returned however many sections were computed.
            return retCoefficients;
        }

    }
}
