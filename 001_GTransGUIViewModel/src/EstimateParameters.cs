/*
 * Fits a plane transformation to matched point pairs by least squares and records the quality of
 * the fit. Estimate checks the input, sets the number of unknowns in the shared EstimationInfo and
 * dispatches to one estimator chosen by EstimationType. setResults then writes each point's
 * residual into its Result and fills in the maximum residuals and the standard uncertainty. Every
 * estimator returns six values {a, b, c, d, tx, ty}, meaning x' = a·x + b·y + tx and y' = c·x +
 * d·y + ty. The unitary, Helmert and affine fits work on copies of the points centred on their
 * means, and derive the shift afterwards from the two centres.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using GTransCLR;

namespace GTransGUI.ViewModel
{
    public class EstimateParameters
    {
        #region Enumerators
        /// <summary>
        /// Identity has no unknowns, Translation two, Unitary three (rotation and shift), Helmert
        /// four (rotation, scale and shift) and Affine six. None makes Estimate return null.
        /// </summary>
        public enum EstimationType
        {
            Identity,
            Translation,
            Unitary,
            Helmert,
            Affine,
            None,
        }
        #endregion

        #region Static methods
        /// <summary>
        /// Returns a new vector holding the component means. An empty sequence gives 0/0, which is
        /// NaN for doubles.
        /// </summary>
        private static Vector2<double> Mean(IEnumerable<Vector2<double>> coords)
        {
            Vector2<double> avg = new Vector2<double>(0, 0);
            int counter = 0;
            foreach (var item in coords)
            {
                avg[0] += item[0];
                avg[1] += item[1];
                counter++;
            }
            avg[0] = avg[0] / counter;
            avg[1] = avg[1] / counter;
            return avg;
        }
        /// <summary>
        /// Sums func over elements paired by index, so c2 must be at least as long as c1.
        /// </summary>
        private static double SpecialSum(Vector2<double>[] c1, Vector2<double>[] c2, Func<Vector2<double>, Vector2<double>, double> func)
        {
            double sum = 0.0d;
            for (int i = 0; i < c1.Length; i++)
            {
                sum = sum + func(c1[i], c2[i]);
            }
            return sum;
        }

        /// <summary>
        /// Sums func over every coordinate in enumeration order.
        /// </summary>
        private static double SpecialSum(IEnumerable<ResultCoordinate> cs, Func<ResultCoordinate, double> func)
        {
            double sum = 0.0d;
            foreach (var item in cs)
            {
                sum = sum + func(item);
            }
            return sum;
        }

        /// <summary>
        /// Sum of the squared lengths of the vectors.
        /// </summary>
        private static double InnerProduct(Vector2<double>[] c1)
        {
            double sum = 0;
            for (int i = 0; i < c1.Length; i++)
            {
                sum = sum + c1[i].X * c1[i].X + c1[i].Y * c1[i].Y;
            }
            return sum;
        }

        /// <summary>
        /// Sum of the dot products of paired vectors, the same quantity the estimators compute
        /// inline.
        /// </summary>
        private static double xXPlusyY(Vector2<double>[] c1, Vector2<double>[] c2)
        {
            double sum = 0;
            for (int i = 0; i < c1.Length; i++)
            {
                sum = sum + c1[i].X * c2[i].X + c1[i].Y * c2[i].Y;
            }
            return sum;
        }

        /// <summary>
        /// Sum of the 2D cross products of paired vectors.
        /// </summary>
        private static double xYMinusyX(Vector2<double>[] c1, Vector2<double>[] c2)
        {
            double sum = 0;
            for (int i = 0; i < c1.Length; i++)
            {
                sum = sum + c1[i].X * c2[i].Y - c1[i].Y * c2[i].X;
            }
            return sum;
        }

        /// <summary>
        /// Copies each pair into new vectors, so later centring leaves the ResultCoordinate objects
        /// unchanged.
        /// </summary>
        private static void CreateCoords(ResultCoordinate[] usedCells,out Vector2<double>[] fromCoords, out Vector2<double>[] toCoords)
        {
            int length = usedCells.Length;
            fromCoords = new Vector2<double>[length];
            toCoords = new Vector2<double>[length];

            int i = 0;
            foreach (var item in usedCells)
            {
                fromCoords[i] = new Vector2<double>(item.FromCoordinate.X, item.FromCoordinate.Y);
                toCoords[i] = new Vector2<double>(item.ToCoordinate.X, item.ToCoordinate.Y);
                i++;
            }
        }

        /// <summary>
        /// Mutates each vector in place. This compiles only because Vector2&lt;double&gt; is a
        /// reference type, since assigning to members of a foreach struct variable is rejected.
        /// </summary>
        private static void ShiftOrigo(Vector2<double>[] coords, Vector2<double> center)
        {
            foreach (var item in coords)
            {
                item.X = item.X - center.X;
                item.Y = item.Y - center.Y;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// info must not be null. A null array returns before info is touched. An empty array
        /// resets the maxima and NrUsed first. None reaches the default case and returns null after
        /// those resets.
        /// </summary>
        public static TransformationPlaneSixParameter Estimate(ResultCoordinate[] usedCells, EstimationType estimationType, EstimationInfo info)
        {
            TransformationPlaneSixParameter transformation = null;
            if (usedCells == null) return null; // invalid case
            info.MaxVX = double.MinValue;
            info.MaxVY = double.MinValue;
            info.MaxLength = 0;
            info.NrUsed = usedCells.Length;
            if (info.NrUsed == 0) return null;

            switch (estimationType)
            {
                case (EstimationType.Identity):
                    {
                        info.NrUnknowns = 0;
                        transformation = IdentityEstimation(usedCells, info);
                        break;
                    }
                case (EstimationType.Translation):
                    {
                        info.NrUnknowns = 2;
                        transformation = TranslationEstimation(usedCells, info);
                        break;
                    }
                case (EstimationType.Unitary):
                    {
                        info.NrUnknowns = 3;
                        transformation = UnitaryEstimation(usedCells, info);
                        break;
                    }
                case (EstimationType.Helmert):
                    {
                        info.NrUnknowns = 4;
                        transformation = HelmertEstimation(usedCells, info);
                        break;
                    }
                case (EstimationType.Affine):
                    {
                        info.NrUnknowns = 6;
                        transformation = AffineEstimation(usedCells, info);
                        break;
                    }
                default: return null; // invalid case
            }

            // Runs only after a successful dispatch, and overwrites the residuals stored in every
            // cell's Result, so each Result must already exist.
            setResults(usedCells, transformation, info);
            return transformation;
        }

        /// <summary>
        /// Each residual is the measured target minus the transformed source. MaxVX and MaxVY keep
        /// the largest signed value, so when all residuals are negative they hold the one closest
        /// to zero, not the largest magnitude.
        /// </summary>
        private static void setResults(ResultCoordinate[] usedCells, TransformationPlaneSixParameter transformation, EstimationInfo info)
        {
            if (transformation == null) return;
            double[] values = transformation.Values;
            // Replaces the 0 set in Estimate with double.MinValue, so the first residual length
            // always replaces it.
            info.MaxLength = double.MinValue;
            foreach (var item in usedCells)
            {
                item.Result.VX = item.ToCoordinate.X - ((item.FromCoordinate.X * values[0] + item.FromCoordinate.Y * values[1] + values[4]));
                item.Result.VY = item.ToCoordinate.Y - ((item.FromCoordinate.X * values[2] + item.FromCoordinate.Y * values[3] + values[5]));
                item.Result.Refresh();
                if (item.Result.VX > info.MaxVX) info.MaxVX = item.Result.VX;
                if (item.Result.VY > info.MaxVY) info.MaxVY = item.Result.VY;
                if (item.Result.Length > info.MaxLength) info.MaxLength = item.Result.Length;
            }

            // Takes the root of the squared-residual sum divided by the redundancy 2n − u. For example,
            // 3 Helmert points give 6 − 4 = 2. Equal values make the divisor zero, and larger u
            // makes it negative.
            info.StandardUncertainty = Math.Sqrt(SpecialSum(usedCells, (c) => c.Result.VX * c.Result.VX + c.Result.VY * c.Result.VY) / (2 * info.NrUsed - info.NrUnknowns));
        }

        /// <summary>
        /// Ignores the points and returns the unit matrix with no shift, typed as a Translation by
        /// zero.
        /// </summary>
        private static TransformationPlaneSixParameter IdentityEstimation(ResultCoordinate[] usedCells, EstimationInfo info)
        {
            string title = "Identity estimation";
            string info1 = "Estimated from ";

            int nrUsedCoords = info.NrUsed;
          

            return new TransformationPlaneSixParameter(title, info1 + nrUsedCoords.ToString() + " coordinates.", "", false, null, new Uuid())
            {
                SixParameterType = TransformationPlaneSixParameter.SixParameterTypeEnum.Translation,
                Values = new double[] { 1, 0, 0, 1, 0, 0 },
            };

        }
        /// <summary>
        /// The shift is the mean of target minus source. From (0,0),(2,0) to (1,1),(3,1): tX =
        /// (1+1)/2 = 1 and tY = (1+1)/2 = 1.
        /// </summary>
        private static TransformationPlaneSixParameter TranslationEstimation(ResultCoordinate[] usedCells, EstimationInfo info)
        {

            double tX = 0, tY = 0;
            foreach (var item in usedCells)
            {
                tX = tX + item.ToCoordinate.X - item.FromCoordinate.X;
                tY = tY + item.ToCoordinate.Y - item.FromCoordinate.Y;
            }
            int nrUsedCoords = info.NrUsed;
            tX = tX / nrUsedCoords;
            tY = tY / nrUsedCoords;
            return new TransformationPlaneSixParameter("Translation estimation", "Estimated from " + nrUsedCoords.ToString() + " coordinates.", "", false, null, new Uuid())
            {
                SixParameterType = TransformationPlaneSixParameter.SixParameterTypeEnum.Translation,
                Values = new double[] { 1, 0, 0, 1, tX, tY },
            };

        }

        private static TransformationPlaneSixParameter UnitaryEstimation(ResultCoordinate[] usedCells, EstimationInfo info)
        {
            Vector2<double>[] fromCoords = null;
            Vector2<double>[] toCoords = null;

            // The means are taken before centring, and centring changes only these copies.
            CreateCoords(usedCells, out fromCoords, out toCoords);
            Vector2<double> fromCenter = Mean(fromCoords);
            Vector2<double> toCenter = Mean(toCoords);
            ShiftOrigo(fromCoords, fromCenter);
            ShiftOrigo(toCoords, toCenter);

            double xXPlusyY = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c2.X + c1.Y * c2.Y);
            double xYMinusyX = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c2.Y - c1.Y * c2.X);

            // Atan2 uses the signs of both sums, so theta covers the full circle. Both sums zero
            // give theta zero.
            double theta = Math.Atan2(xYMinusyX, xXPlusyY);
            double costh = Math.Cos(theta);
            double sinth = Math.Sin(theta);

            // The shift maps the source centre onto the target centre after rotation: b = toCenter
            // − R·fromCenter.
            double bX = toCenter.X - fromCenter.X * costh + fromCenter.Y * sinth;
            double bY = toCenter.Y - fromCenter.Y * costh - fromCenter.X * sinth;

            // Example: from (1,0),(−1,0) to (0,1),(0,−1), the dot sum is 0 and the cross sum is 2.
            // Theta is then π/2, cos 0 and sin 1, giving x' = −y and y' = x, so (1,0) goes to
            // (0,1).
            return new TransformationPlaneSixParameter("Unitary estimation", "Estimated from " + usedCells.Length.ToString() + " coordinates.", "", false, null, new Uuid())
            {
                SixParameterType = TransformationPlaneSixParameter.SixParameterTypeEnum.Unitary,
                Values = new double[] { costh, -sinth, sinth, costh, bX, bY },
            };
        }
        /// <summary>
        /// Uses the same centring as the unitary fit but without normalising, so a and c are
        /// scale·cos and scale·sin.
        /// </summary>
        private static TransformationPlaneSixParameter HelmertEstimation(ResultCoordinate[] usedCells, EstimationInfo info)
        {
            Vector2<double>[] fromCoords = null;
            Vector2<double>[] toCoords = null;

            CreateCoords(usedCells, out fromCoords, out toCoords);
            Vector2<double> fromCenter = Mean(fromCoords);
            Vector2<double> toCenter = Mean(toCoords);
            ShiftOrigo(fromCoords, fromCenter);
            ShiftOrigo(toCoords, toCenter);

            double normSq = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c1.X + c1.Y * c1.Y);
            double xXPlusyY = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c2.X + c1.Y * c2.Y);
            double xYMinusyX = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c2.Y - c1.Y * c2.X);

            // Example: from (1,0),(−1,0) to (0,2),(0,−2), normSq is 2, the dot sum 0 and the cross
            // sum 4. So a = 0 and c = 2, giving x' = −2y and y' = 2x. If all source points
            // coincide, normSq is 0 and the values become NaN or infinite.
            double a = xXPlusyY / normSq;
            double c = xYMinusyX / normSq;
            double b = toCenter.X - fromCenter.X * a + fromCenter.Y * c;
            double d = toCenter.Y - fromCenter.Y * a - fromCenter.X * c;


            return new TransformationPlaneSixParameter("Helmert estimation", "Estimated from " + usedCells.Length.ToString() + " coordinates.", "", false, null, new Uuid())
            {
                SixParameterType = TransformationPlaneSixParameter.SixParameterTypeEnum.Helmert,
                Values = new double[] { a, -c, c, a, b, d },
            };
        }

        /// <summary>
        /// Solves two separate 2×2 normal-equation systems on centred data by Cramer's rule. One
        /// gives the target X row (a, b) and the other the target Y row (d, e).
        /// </summary>
        private static TransformationPlaneSixParameter AffineEstimation(ResultCoordinate[] usedCells, EstimationInfo info)
        {
            Vector2<double>[] fromCoords = null;
            Vector2<double>[] toCoords = null;

            CreateCoords(usedCells, out fromCoords, out toCoords);
            Vector2<double> fromCenter = Mean(fromCoords);
            Vector2<double> toCenter = Mean(toCoords);
            ShiftOrigo(fromCoords, fromCenter);
            ShiftOrigo(toCoords, toCenter);

            double sumY2 = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.Y * c1.Y);
            double sumXX = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c2.X);
            double sumXY = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c1.Y);
            double sumYX = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.Y * c2.X);
            double sumX2 = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c1.X);
            double sumXC = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.X * c2.Y);
            double sumYC = SpecialSum(fromCoords, toCoords, (c1, c2) => c1.Y * c2.Y);

            // Determinant of the normal matrix. It is zero when the centred source points lie on
            // one line, as with only two points, and then the coefficients become NaN or infinite.
            double div = sumX2 * sumY2 - sumXY * sumXY;

            double a = (sumY2 * sumXX - sumXY * sumYX) / div;
            double b = (sumX2 * sumYX - sumXY * sumXX) / div;
            double cc = toCenter.X - a * fromCenter.X - b * fromCenter.Y;

            double d = (sumY2 * sumXC - sumXY * sumYC) / div;
            double e = (sumX2 * sumYC - sumXY * sumXC) / div;
            double f = toCenter.Y - d * fromCenter.X - e * fromCenter.Y;

            // Stored as {a, b, d, e, cc, f}, so d and e form the second row and cc and f the
            // shift, matching the layout setResults applies.
            return new TransformationPlaneSixParameter("Affine estimation", "Estimated from " + usedCells.Length.ToString() + " coordinates.", "", false, null, new Uuid())
            {
                SixParameterType = TransformationPlaneSixParameter.SixParameterTypeEnum.Affine,
                Values = new double[] { a, b, d, e, cc, f },
            };

        }
        #endregion

    }
}
